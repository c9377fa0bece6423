/*
 * Drives the BP-e communicator end to end against a local SEFAZ server: authorization, rejections,
 * cancellation, contingency and the raw web-service call. Each test opens a SefazLocal so the
 * library's URL points at that server, builds requests through Apoio, and inspects the return
 * codes and the returned XML. The server's request counter shows which calls actually went out.
 */
using System.Security.Cryptography.X509Certificates;
using GaldeZa.Bpe.Sefaz;
using GaldeZa.Bpe.Sefaz.Conversores;
using GaldeZa.Bpe.Sefaz.NT2025V00113;
using GaldeZa.Bpe.Sefaz.Properties;
using GaldeZa.Dominio.Bpe.Sefaz;
using GaldeZa.Dominio.Nfe.Bpe;
using GaldeZa.Sefaz;
using GaldeZa.Tipos;
using Ninject;
using Xunit;

namespace GaldeZa.Tests
{
    public class ComunicadorDaSefazDaBpeTests
    {
        /// <summary>
        /// Resolved from the shared kernel, so the tests exercise the library's own bindings.
        /// </summary>
        private static IComunicadorDaSefazDaBpe Comunicador() => Apoio.Kernel.Get<IComunicadorDaSefazDaBpe>();

        [Fact]
        public void PedidoDeAutorizacao_AutorizaEDevolveOProc()
        {
            using (new SefazLocal())
            {
                var requisicao = Apoio.NovaRequisicao();

                var retorno = Comunicador().PedidoDeAutorizacao(requisicao);

                // 100 means authorized; the protocol must carry the sent key, a 15-character
                // number and the same digest as the signed XML that was sent.
                Assert.Equal(100, retorno.CodigoRet);
                Assert.Equal(requisicao.NotaFiscalBilhete.ChaveDeAcesso, retorno.Protocolo.chBpe);
                Assert.Equal(15, retorno.Protocolo.nProt.Length);
                Assert.Equal(retorno.XmlEnvio.ComoDocument().GetElementsByTagName("DigestValue", Apoio.Dsig)[0].InnerText, retorno.Protocolo.digVal);
                var proc = retorno.XMLProc.ComoDocument();
                Assert.Equal(retorno.Protocolo.nProt, proc.Valor("/b:bpeTMProc/b:protBPe/b:infProt/b:nProt"));
                // The validator reports problems as text, so an empty string means the proc
                // passed.
                Assert.Equal(string.Empty, Apoio.Kernel.Get<IValidadorDeXmlDaBpe>().ValidaArquivoProcNFe(requisicao.NotaFiscalBilhete, proc).ToString());
            }
        }

        [Fact]
        public void PedidoDeAutorizacao_RejeitadoSemConexaoOuForaDoSchema()
        {
            using (var sefaz = new SefazLocal())
            {
                // The communicator is built by hand to inject a signer that edits the XML after
                // signing; the result is 297, with no protocol or proc returned.
                var conversores = new ConversoresDeXmlDaBpe(new ConversorDeXmlDaBpeParaNT2025v00113(new AssinaturaAlterada()));
                var alterada = new ComunicadorDaSefazDaBpe(conversores, Apoio.Kernel.Get<IUrlDosServicos>(), Apoio.Kernel.Get<IValidadorDeXmlDaBpe>())
                    .PedidoDeAutorizacao(Apoio.NovaRequisicao());
                Assert.Equal(297, alterada.CodigoRet);
                Assert.Null(alterada.Protocolo);
                Assert.Null(alterada.XMLProc);

                var foraDoSchema = Apoio.NovaRequisicao();
                // A three-digit CNPJ fails schema validation with 225; a server count of 1 shows
                // that only the tampered request reached the server.
                foraDoSchema.NotaFiscalBilhete.Emitente.IdFiscal.Cnpj = "123";
                Assert.Equal(225, Comunicador().PedidoDeAutorizacao(foraDoSchema).cStat);
                Assert.Equal(1, sefaz.Servidor.Requisicoes);

                // Nothing listens on port 1 of the loopback address, so the connection fails and
                // is reported as cStat 0 with the connection-error message.
                Settings.Default.UrlDaSefaz = "http://127.0.0.1:1";
                var semConexao = Comunicador().PedidoDeAutorizacao(Apoio.NovaRequisicao());
                Assert.Equal(0, semConexao.cStat);
                Assert.StartsWith("Erro na tentativa de conexão com o servidor. Erro: ", semConexao.xMotivo);
            }
        }

        [Fact]
        public void PedidoDeCancelamento_DeUmBilheteAutorizado()
        {
            using (new SefazLocal())
            {
                var autorizado = Comunicador().PedidoDeAutorizacao(Apoio.NovaRequisicao());
                var cancelamento = Apoio.NovaRequisicao();
                // The authorized proc identifies the ticket being cancelled; the motive and event
                // time complete the event.
                cancelamento.ProcXml = autorizado.XMLProc;
                cancelamento.Motivo = "Viagem cancelada pelo passageiro";
                cancelamento.DataEvento = System.DateTime.Now;

                // A protocol number that differs from the authorized one is refused with 222; the
                // real number gives 135, a registered event.
                cancelamento.Protocolo = "143269999999999";
                var outroProtocolo = Comunicador().PedidoDeCancelamento(cancelamento);
                cancelamento.Protocolo = autorizado.Protocolo.nProt;
                var retorno = Comunicador().PedidoDeCancelamento(cancelamento);

                Assert.Equal(222, outroProtocolo.cStat);
                Assert.Equal(135, retorno.cStat);
                var proc = retorno.XmlRetorno.ComoDocument();
                Assert.Equal("procEventoBPe", proc.DocumentElement.LocalName);
                Assert.Equal("135", proc.Valor("/b:procEventoBPe/b:retEventoBPe/b:infEvento/b:cStat"));
                Assert.Equal(autorizado.Protocolo.nProt, proc.Valor("//b:eventoBPe//b:evCancBPe/b:nProt"));
                Assert.True(Apoio.AssinaturaValida(proc));
            }
        }

        [Fact]
        public void PedidoEmContingencia_NaoEnviaEDevolveORecebimentoLocal()
        {
            using (var sefaz = new SefazLocal())
            {
                var retorno = Comunicador().PedidoDeAutorizacaoEmContingencia(Apoio.NovaRequisicao());

                // Contingency authorizes locally: no request reaches the server, yet the proc
                // comes back with 100 and an all-zero protocol number.
                Assert.Equal(0, sefaz.Servidor.Requisicoes);
                Assert.Equal(100, retorno.CodigoRet);
                Assert.Equal("0000000000000000", retorno.XMLProc.ComoDocument().Valor("/b:bpeTMProc/b:protBPe/b:infProt/b:nProt"));
            }
        }

        [Fact]
        public void WebService_Executar_DevolveORetornoDaTag()
        {
            using (var sefaz = new SefazLocal())
            {
                var requisicao = Apoio.NovaRequisicao();
                // Passing true makes the converter sign the XML; ConversorDeXmlDaBpeTests shows
                // contingency XML coming back unsigned without it.
                var xml = Apoio.Kernel.Get<IConversoresDeXmlDaBpe>().ObterConversorPara("NT2025V00113").ObterXmlNfeAutorizacao(requisicao, true);
                var servico = new WebService(xml, requisicao.Certificate2, sefaz.Servidor.Url, "nfcomResultMsg", "http://www.portalfiscal.inf.br/bpe/wsdl/BPeRecepcaoTM");

                servico.Executar();

                Assert.Equal("retBPe", servico.RetornoXML.DocumentElement.LocalName);
                Assert.Equal("100", servico.RetornoXML.Valor("/b:retBPe/b:cStat"));
                // A string with ç round-trips through GZIP, showing that non-ASCII characters
                // survive compression.
                Assert.Equal("<a>ç</a>", servico.GZIPDecompress(servico.GZIPCompress("<a>ç</a>")));
            }
        }

        private class AssinaturaAlterada : IAssinador
        {
            /// <summary>
            /// Signs normally, then renames the emitter inside the signed text, so the digest no
            /// longer matches the content.
            /// </summary>
            public string Assinar(X509Certificate2 certificado, string xml, string raiz, string noParaAssinar)
            {
                return new AssinadorDeXml().Assinar(certificado, xml, raiz, noParaAssinar).Replace("Viação Teste Ltda", "Viação Outra Ltda");
            }
        }
    }
}
