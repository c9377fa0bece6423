/*
 * Checks the NT2025V00113 converter: how the ticket's fields land in the BP-e XML and how the XML
 * is signed. The tests cover the plain request, XML supplied by hand or for contingency, and an
 * emission time taken from the server clock.
 */
using System.Globalization;
using System.Threading;
using GaldeZa.Dominio.Bpe.Sefaz;
using Ninject;
using Xunit;

namespace GaldeZa.Tests
{
    public class ConversorDeXmlDaBpeTests
    {
        private static IConversorDeXmlDaBpe Conversor() => Apoio.Kernel.Get<IConversoresDeXmlDaBpe>().ObterConversorPara("NT2025V00113");

        [Fact]
        public void DosDadosDaNota_PreencheCadaGrupoComPontoEAssinaOInfBPe()
        {
            // pt-BR writes decimals with a comma; the expected values below prove that the
            // converter writes a point anyway.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            var requisicao = Apoio.NovaRequisicao();

            var xml = Conversor().ObterXmlNfeAutorizacao(requisicao, true);

            Assert.Equal("BPe" + requisicao.NotaFiscalBilhete.ChaveDeAcesso, xml.Valor("/b:BPeTM/b:infBPe/@Id"));
            Assert.Equal("43", xml.Valor("//b:ide/b:cUF"));
            Assert.Equal("2", xml.Valor("//b:ide/b:tpAmb"));
            Assert.Equal("12345678", xml.Valor("//b:ide/b:cBP"));
            Assert.Equal("5357", xml.Valor("//b:ide/b:CFOP"));
            // Document numbers and the postal code lose their punctuation and keep digits only.
            Assert.Equal("12345678000195", xml.Valor("//b:emit/b:CNPJ"));
            Assert.Equal("90010000", xml.Valor("//b:emit/b:enderEmit/b:CEP"));
            Assert.Equal("1234.50", xml.Valor("//b:detBPeTM/b:det/b:vBP"));
            Assert.Equal("148.14", xml.Valor("//b:det/b:imp/b:ICMS/b:ICMS00/b:vICMS"));
            Assert.Equal("000", xml.Valor("//b:det/b:imp/b:IBSCBS/b:CST"));
            Assert.Equal("0.90", xml.Valor("//b:det/b:imp/b:IBSCBS/b:gIBSCBS/b:gCBS/b:pCBS"));
            // The passenger count is zero-padded to five digits.
            Assert.Equal("00040", xml.Valor("//b:det/b:Comp/b:qComp"));
            Assert.Equal("1234.50", xml.Valor("//b:total/b:vTotDFe"));
            Assert.Equal("1234.50", xml.Valor("//b:total/b:IBSCBSTot/b:vBCIBSCBS"));
            Assert.Equal("11.11", xml.Valor("//b:total/b:IBSCBSTot/b:gCBS/b:vCBS"));
            Assert.Equal("12345678909", xml.Valor("//b:autXML/b:CPF"));
            // Line breaks in the complementary information become semicolons.
            Assert.Equal("Linha 1;Linha 2", xml.Valor("//b:infAdic/b:infCpl"));
            Assert.Equal("98765432000198", xml.Valor("//b:infRespTec/b:CNPJ"));
            Assert.True(Apoio.AssinaturaValida(xml));
        }

        [Fact]
        public void XmlManualEDeContingencia_PerdemAAssinaturaAntigaESaoAssinadosDeNovo()
        {
            var assinado = Conversor().ObterXmlNfeAutorizacao(Apoio.NovaRequisicao(), true).OuterXml;
            // Editing the signed text invalidates its signature, so a valid signature afterwards
            // proves that the converter signed again.
            var alterado = assinado.Replace("Viação Teste Ltda", "Viação Alterada Ltda");

            var manual = Apoio.NovaRequisicao();
            manual.XmlDeEnvioManual = alterado;
            var contingencia = Apoio.NovaRequisicao();
            contingencia.XmlContingencia = alterado;

            // Both the manual and the contingency XML are used as given rather than rebuilt from
            // the ticket, as the edited name shows.
            foreach (var requisicao in new[] { manual, contingencia })
            {
                var xml = Conversor().ObterXmlNfeAutorizacao(requisicao, true);

                Assert.Equal("Viação Alterada Ltda", xml.Valor("//b:emit/b:xNome"));
                Assert.True(Apoio.AssinaturaValida(xml));
            }

            // Without the signing flag, the old signature is still removed and no new one is
            // added.
            Assert.Empty(Conversor().ObterXmlNfeAutorizacao(contingencia).GetElementsByTagName("Signature", Apoio.Dsig));
        }

        [Fact]
        public void HoraDoServidorParaEmissao_UsaADataDaNotaComAHoraDoServidorDoSap()
        {
            var requisicao = Apoio.NovaRequisicao();
            requisicao.ConfiguracaoDoEmitente.HoraDoServidorParaEmissao = true;

            var dhEmi = Conversor().ObterXmlNfeAutorizacao(requisicao).Valor("//b:ide/b:dhEmi");

            Assert.StartsWith("2026-12-10T", dhEmi);
            // Characters 11 to 18 of dhEmi hold the time of day, which must be within seconds of
            // now and not the ticket's own hour.
            var hora = System.DateTime.ParseExact(dhEmi.Substring(11, 8), "HH:mm:ss", CultureInfo.InvariantCulture).TimeOfDay;
            Assert.InRange((System.DateTime.Now.TimeOfDay - hora).TotalSeconds, -1, 5);
        }
    }
}
