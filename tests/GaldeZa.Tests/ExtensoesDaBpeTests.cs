/*
 * Checks the text helpers that the BP-e XML and its display rely on: decimal formats, access-key
 * grouping, date display and the GZip64 round trip.
 */
using System.Globalization;
using System.Threading;
using GaldeZa.Bpe.Sefaz;
using Xunit;

namespace GaldeZa.Tests
{
    public class ExtensoesDaBpeTests
    {
        [Fact]
        public void FormasTDec_UsamPontoEOmitemOsOpcionaisVazios()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");

            // Each TDec form writes its decimals with a point: 1.23456 rounds to 1.2346 for four
            // places and 0.1234567 to 0.123457 for six. Null gives 0 for required forms and null
            // for the Opc ones.
            Assert.Equal("1234.50", ((decimal?)1234.5m).ParseTo_TDec_1302());
            Assert.Equal("1.2346", ((decimal?)1.23456m).ParseTo_TDec_0204v());
            Assert.Equal("12.50", ((decimal?)12.5m).ParseTo_TDec_0302a04());
            Assert.Equal("0.123457", ((decimal?)0.1234567m).ParseTo_TDec_1206());
            Assert.Equal("0", ((decimal?)null).ParseTo_TDec_1302());
            Assert.Null(((decimal?)null).ParseTo_TDec_1302Opc());
            Assert.Null(((decimal?)null).ParseTo_TDec_0302a04Opc());
            Assert.Null(((decimal?)null).ParseTo_TDec_1104Opc());
        }

        [Fact]
        public void ChaveEDatas_NosFormatosDeExibicao()
        {
            // The 44-digit key is split into eleven space-separated groups of four; blank input
            // yields an empty string.
            Assert.Equal("4326 1212 3456 7800 0195 6300 1000 0001 2311 2345 6789", "43261212345678000195630010000001231123456789".ToDceKeyFormat());
            Assert.Equal(string.Empty, " ".ToDceKeyFormat());
            Assert.Equal("10/12/2026 08:30:00", "2026-12-10T08:30:00".ToDateTimeFormat());
            Assert.Equal("10/12/2026 08:30:00", "20261210083000".ToDateTimeFormat());
            // Text that is not a recognized date comes back unchanged.
            Assert.Equal("sem data", "sem data".ToDateTimeFormat());
        }

        [Fact]
        public void GZip64_VoltaAoTextoAoDescompactar()
        {
            var texto = "<BPeTM>ção</BPeTM>";

            Assert.Equal(texto, new WebService(null, null, "http://127.0.0.1/", "x", "y").GZIPDecompress(texto.GZip64()));
        }
    }
}
