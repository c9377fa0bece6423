/*
 * These are the contracts for the BP-e exchange with SEFAZ. A communicator takes one
 * RequisicaoBpeEnvio and returns a RequisicaoBpeRetorno for each of four calls: schema validation,
 * authorisation, cancellation and authorisation in contingency. The other contracts cover the rest
 * of the work. A converter is chosen by schema version and turns a request into XML, optionally
 * signed, and a reply into a RequisicaoBpeRetorno or a proc document. Service URLs are looked up
 * by state, environment and version. Validators return their findings as text in a StringBuilder.
 */
namespace GaldeZa.Dominio.Bpe.Sefaz
{
    using System.Text;
    using System.Xml;
    using GaldeZa.Dominio.Bpe.Mapper;
    using GaldeZa.Dominio.Nfe.Bpe;

    public interface IComunicadorDaSefazDaBpe
    {
        RequisicaoBpeRetorno ValidarSchema(RequisicaoBpeEnvio requisicao);

        RequisicaoBpeRetorno PedidoDeAutorizacao(RequisicaoBpeEnvio requisicao);

        RequisicaoBpeRetorno PedidoDeCancelamento(RequisicaoBpeEnvio requisicao);

        RequisicaoBpeRetorno PedidoDeAutorizacaoEmContingencia(RequisicaoBpeEnvio requisicao);
    }

    public interface IConversoresDeXmlDaBpe
    {
        /// <summary>
        /// The example sends a version string such as "NT2025V00113" here, taken from the note's
        /// versaoSchema.
        /// </summary>
        IConversorDeXmlDaBpe ObterConversorPara(string versaoSchema);
    }

    public interface IConversorDeXmlDaBpe
    {
        XmlDocument ObterXmlNfeAutorizacao(RequisicaoBpeEnvio requisicao, bool deveAssinar = false);

        RequisicaoBpeRetorno ConverterRetornoBpeAutorizacao(string xmlDeEnvio, string xmlDoRetorno);

        XmlDocument ObterXmlProc(NotaFiscalBilhete nota, string xmlEnvio, string xmlRetorno);

        XmlDocument ObterXmlDoCancelamento(RequisicaoBpeEnvio requisicao, bool deveAssinar = false);

        RequisicaoBpeRetorno ConverterRetornoDoCancelamento(string xmlDeEnvio, string xmlDoRetorno);

        /// <summary>
        /// Takes the reply first and the sent XML second, the reverse of the order ObterXmlProc
        /// uses.
        /// </summary>
        string ObterXmlProcEventoCancelamento(string xmlRetorno, string xmlEnvio);
    }

    public interface IUrlDosServicos
    {
        /// <summary>
        /// The state and environment come as the numeric short codes that a request's cUF and tpAmb
        /// carry.
        /// </summary>
        string UrlDeAutorizacao(short uf, short tpAmb, string versao);

        string UrlDeRecepcaoEvento(short uf, short tpAmb, string versao);

        string UrlDeConsulta(short uf, short tpAmb, string versao);

        string UrlDeConsultaStatus(short uf, short tpAmb, string versao);

        string UrlDeQrcode(short uf, short tpAmb, string versao);
    }

    public interface IValidadorDeXmlDaBpe
    {
        StringBuilder ValidaArquivoDeEnvio(NotaFiscalBilhete notaFiscalDeTeleComunicacoes, XmlDocument xml);

        StringBuilder ValidaArquivoProcNFe(NotaFiscalBilhete notaFiscalDeTeleComunicacoes, XmlDocument xml);

        StringBuilder ValidarEvento(XmlDocument xml, string pasta, string versao, string xsd);
    }

    public interface IValidadorDeSchemaDaBpe
    {
        string ObterArquivoDoEsquema(string versaoSchema, string versao, string arquivoDoEsquema);

        StringBuilder Validar(string arquivoSchema, string stringXml);
    }

    public interface IGeradorDeChaveDeAcesso
    {
        void GerarChave();
    }
}
