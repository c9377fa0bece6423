/*
 * Runs schema validation through the communicator and the validator, both resolved from the shared
 * Ninject kernel in Apoio. It builds a request with Apoio.NovaRequisicao, or XML from the
 * converter keyed "NT2025V00113". It then checks the SchemaValido flag, cStat 225 and the
 * translated xMotivo, and that each kind of document is checked against the right schema folder.
 */
using System;
using GaldeZa.Dominio.Bpe.Sefaz;
using Ninject;
using Xunit;

namespace GaldeZa.Tests
{
    public class ValidacaoDeSchemaTests
    {
        private static IComunicadorDaSefazDaBpe Comunicador() => Apoio.Kernel.Get<IComunicadorDaSefazDaBpe>();

        /// <summary>
        /// Serializes a fresh request with the "NT2025V00113" converter, passing true, and returns
        /// the raw text so tests can edit it.
        /// </summary>
        private static string XmlAssinado() => Apoio.Kernel.Get<IConversoresDeXmlDaBpe>().ObterConversorPara("NT2025V00113").ObterXmlNfeAutorizacao(Apoio.NovaRequisicao(), true).OuterXml;

        [Fact]
        public void ValidarSchema_DeUmBilheteValido()
        {
            var retorno = Comunicador().ValidarSchema(Apoio.NovaRequisicao());

            // Passing xMotivo as the message shows the validator's reason when the assertion
            // fails.
            Assert.True(retorno.SchemaValido, retorno.xMotivo);
            Assert.Equal("Schema BP-e TM Válido!", retorno.xMotivo);
        }

        [Fact]
        public void ValidarSchema_ComValorInvalido_TraduzAMensagem()
        {
            var requisicao = Apoio.NovaRequisicao();
            // Replace only has an effect if the generated XML holds exactly this vTotDFe text; if
            // the request's total changes, the comma never appears and the test fails on
            // SchemaValido instead.
            requisicao.XmlDeEnvioManual = XmlAssinado().Replace("<vTotDFe>1234.50</vTotDFe>", "<vTotDFe>1234,50</vTotDFe>");

            var retorno = Comunicador().ValidarSchema(requisicao);

            Assert.False(retorno.SchemaValido);
            Assert.Equal(225, retorno.cStat);
            Assert.Equal("Erro de validação: valor [1234,50] inválido.", retorno.xMotivo);
        }

        [Fact]
        public void ValidarSchema_ComElementoForaDeLugar_TraduzAMensagem()
        {
            var requisicao = Apoio.NovaRequisicao();
            // A null RazaoSocial produces XML the schema rejects, and the expected message names
            // the element pair 'IEST, xNome'.
            requisicao.NotaFiscalBilhete.Emitente.RazaoSocial = null;

            var retorno = Comunicador().ValidarSchema(requisicao);

            Assert.False(retorno.SchemaValido);
            Assert.Equal(225, retorno.cStat);
            Assert.Equal("Erro no XML: \nValor incorreto em 'IEST, xNome'.\n", retorno.xMotivo);
        }

        [Fact]
        public void ProcEEvento_ValidamNosSeusSchemas_ESemAPastaLancam()
        {
            var requisicao = Apoio.NovaRequisicao();
            var chave = requisicao.NotaFiscalBilhete.ChaveDeAcesso;
            // A hand-built authorization response whose protBPe carries the request's own key with
            // cStat 100, so it can be merged into a proc document.
            var retBPe = "<retBPe xmlns=\"http://www.portalfiscal.inf.br/bpe\" versao=\"1.00\"><tpAmb>2</tpAmb><cUF>43</cUF><verAplic>RS1</verAplic><cStat>100</cStat><xMotivo>Autorizado</xMotivo>"
                + "<protBPe versao=\"1.00\"><infProt><tpAmb>2</tpAmb><verAplic>RS1</verAplic><chBPe>" + chave + "</chBPe><dhRecbto>2026-12-10T08:00:05-03:00</dhRecbto>"
                + "<nProt>143260000000001</nProt><digVal>yFySStacXJm3Xw2zsLV8byf/DHE=</digVal><cStat>100</cStat><xMotivo>Autorizado o uso do BP-e</xMotivo></infProt></protBPe></retBPe>";
            var conversor = Apoio.Kernel.Get<IConversoresDeXmlDaBpe>().ObterConversorPara("NT2025V00113");
            var proc = conversor.ObterXmlProc(requisicao.NotaFiscalBilhete, XmlAssinado(), retBPe);
            var validador = Apoio.Kernel.Get<IValidadorDeXmlDaBpe>();

            // An empty ToString result means the validator collected no errors.
            Assert.Equal(string.Empty, validador.ValidaArquivoProcNFe(requisicao.NotaFiscalBilhete, proc).ToString());
            Assert.Equal(string.Empty, validador.ValidarEvento(conversor.ObterXmlNfeAutorizacao(requisicao, true), "NT2025V00113", "1.00", "bpeTM_v{0}.xsd").ToString());
            // The proc document does not fit the bpeTM schema, which shows that ValidarEvento
            // checks against the named schema file rather than the document's type.
            Assert.NotEqual(string.Empty, validador.ValidarEvento(proc, "NT2025V00113", "1.00", "bpeTM_v{0}.xsd").ToString());
            // Assert.Throws requires exactly System.Exception, so a missing schema folder must
            // throw the base type, not a subclass.
            var semPasta = Assert.Throws<Exception>(() => validador.ValidarEvento(proc, "NT1999V00001", "1.00", "bpeTM_v{0}.xsd"));
            Assert.StartsWith("Diretório de Schemas não encontrado", semPasta.Message);
        }
    }
}
