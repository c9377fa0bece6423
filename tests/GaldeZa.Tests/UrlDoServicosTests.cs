/*
 * Checks the service address lookup against fixed expected URLs for each pair of code and
 * environment (1 for the production host, 2 for the homologação host). It covers codes that reuse
 * the hosts of code 43 with one QR code exception, codes with their own hosts, lookups that throw,
 * and the global UrlDaSefaz setting that replaces the host but keeps the path.
 */
using GaldeZa.Bpe.Sefaz;
using GaldeZa.Bpe.Sefaz.Properties;
using Xunit;

namespace GaldeZa.Tests
{
    public class UrlDoServicosTests
    {
        private readonly UrlDoServicos _urls = new UrlDoServicos();

        [Fact]
        public void CadaServicoDoRs_NosDoisAmbientes()
        {
            Assert.Equal("https://bpe.svrs.rs.gov.br/ws/bpeRecepcaoTM/bpeRecepcaoTM.asmx", _urls.UrlDeAutorizacao(43, 1, "1.00"));
            Assert.Equal("https://bpe-homologacao.svrs.rs.gov.br/ws/bpeRecepcaoTM/bpeRecepcaoTM.asmx", _urls.UrlDeAutorizacao(43, 2, "1.00"));
            Assert.Equal("https://bpe.svrs.rs.gov.br/ws/bpeRecepcaoEvento/bpeRecepcaoEvento.asmx", _urls.UrlDeRecepcaoEvento(43, 1, "1.00"));
            Assert.Equal("https://bpe-homologacao.svrs.rs.gov.br/ws/bpeConsulta/bpeConsulta.asmx", _urls.UrlDeConsulta(43, 2, "1.00"));
            Assert.Equal("https://bpe.svrs.rs.gov.br/ws/bpeStatusServico/bpeStatusServico.asmx", _urls.UrlDeConsultaStatus(43, 1, "1.00"));
            // The QR code address is the same portal host for every environment and has no .asmx
            // path.
            Assert.Equal("https://dfe-portal.svrs.rs.gov.br/bpe/qrCode", _urls.UrlDeQrcode(43, 2, "1.00"));
        }

        [Fact]
        public void EstadosDaSvrs_CopiamORsExcetoOQrCodeDaPb()
        {
            Assert.Equal(_urls.UrlDeAutorizacao(43, 2, "1.00"), _urls.UrlDeAutorizacao(42, 2, "1.00"));
            Assert.Equal(_urls.UrlDeQrcode(43, 1, "1.00"), _urls.UrlDeQrcode(33, 1, "1.00"));
            Assert.Equal("http://www.receita.pb.gov.br/bpe/qrCode", _urls.UrlDeQrcode(25, 1, "1.00"));
            // The generic UrlDe takes the service name as a string, and code 99 falls back to the
            // same consulta address as code 43.
            Assert.Equal(_urls.UrlDeConsulta(43, 1, "1.00"), _urls.UrlDe(99, 1, "CONSULTA", "1.00"));
        }

        [Fact]
        public void EmissorProprioEmHomologacao_UsaOsSeusHostsDeHomologacao()
        {
            Assert.Equal("https://hbpe.fazenda.mg.gov.br/bpe/services/BPeConsulta", _urls.UrlDeConsulta(31, 2, "1.00"));
            Assert.Equal("https://hbpe.fazenda.mg.gov.br/bpe/services/BPeStatusServico", _urls.UrlDeConsultaStatus(31, 2, "1.00"));
            Assert.Equal("https://homologacao.bpe.ms.gov.br/ws/BPeConsulta", _urls.UrlDeConsulta(50, 2, "1.00"));
        }

        [Fact]
        public void EmissorProprioSemAutorizacaoEVersaoDesconhecida_Lancam()
        {
            Assert.Equal("https://bpe.fazenda.sp.gov.br/BPeWeb/services/BPeRecepcaoEvento.asmx", _urls.UrlDeRecepcaoEvento(35, 1, "1.00"));
            // Code 35 has an event address but no authorization address in environment 2, and the
            // exception carries the environment that failed.
            var semAutorizacao = Assert.Throws<UrlDoServicoNaoEncontradoException>(() => _urls.UrlDeAutorizacao(35, 2, "1.00"));
            Assert.Equal(2, semAutorizacao.CodigoDoAmbiente);
            // A version with no entry throws even for a code and service that resolve under
            // "1.00".
            Assert.Throws<UrlDoServicoNaoEncontradoException>(() => _urls.UrlDeConsulta(43, 1, "2.00"));
        }

        [Fact]
        public void ComUrlDaSefaz_ApontaParaElaEMantemOCaminho()
        {
            Settings.Default.UrlDaSefaz = "http://127.0.0.1:8089";
            try
            {
                Assert.Equal("http://127.0.0.1:8089/ws/bpeRecepcaoTM/bpeRecepcaoTM.asmx", _urls.UrlDeAutorizacao(42, 1, "1.00"));
                // Code 35 keeps its own path, which shows that only the scheme, host and port are
                // swapped.
                Assert.Equal("http://127.0.0.1:8089/BPeWeb/services/BPeRecepcaoEvento.asmx", _urls.UrlDeRecepcaoEvento(35, 1, "1.00"));
            }
            finally
            {
                Settings.Default.UrlDaSefaz = string.Empty;
            }
        }
    }
}
