/*
 * Sends BP-e documents to SEFAZ web services and turns their replies into RequisicaoBpeRetorno
 * results. Each operation selects a converter by versaoSchema and builds the request XML. Where
 * validation applies, it checks the XML through ValidarOXmlDeEnvio, then calls a SOAP 1.2 client
 * that carries the request's client certificate. Authorization sends the document gzip-compressed
 * and Base64-encoded and, on status 100, attaches a proc XML; cancellation sends the event
 * document and, on status 135, replaces the returned XML with an event-proc XML. Contingency makes
 * no call: it builds a local authorized-style reply and runs it through the same conversion.
 */
using GaldeZa.Bpe.Sefaz.BPeRecepcaoTM;
namespace GaldeZa.Bpe.Sefaz
{
    using System;
    using System.Web.Services.Protocols;

    using GaldeZa.Bpe.Sefaz.BPeEventos;
    using GaldeZa.Dominio.Bpe.Mapper;
    using System.Xml;
    using GaldeZa.Dominio.Bpe.Sefaz;
    using GaldeZa.Dominio.Nfe.Bpe;
    
    /// <summary>
    /// Comunicador com o SEFAZ
    /// </summary>
    public class ComunicadorDaSefazDaBpe : IComunicadorDaSefazDaBpe
    {
        /// <summary>
        /// Supplies the version-specific converter that builds request XML and parses replies.
        /// </summary>
        private readonly IConversoresDeXmlDaBpe _conversorDeXml;

        /// <summary>
        /// Resolves service URLs by UF, environment and version.
        /// </summary>
        private readonly IUrlDosServicos _urlDoServicos;

        /// <summary>
        /// Produces the schema error text that decides whether a document may be sent.
        /// </summary>
        private readonly IValidadorDeXmlDaBpe _validadorDoXml;

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="ComunicadorDaSefazDaBpe"/>.
        /// </summary>
        /// <param name="conversorDeXml">The conversor de XML.</param>
        /// <param name="urlDoServicos">The URL dos serviços.</param>
        /// <param name="validadorDoXml">The validador do XML.</param>
        public ComunicadorDaSefazDaBpe(IConversoresDeXmlDaBpe conversorDeXml, IUrlDosServicos urlDoServicos, IValidadorDeXmlDaBpe validadorDoXml)
        {
            // No null checks are made, so a missing dependency surfaces on its first use.
            this._conversorDeXml = conversorDeXml;
            this._urlDoServicos = urlDoServicos;
            this._validadorDoXml = validadorDoXml;
        }

        /// <summary>
        /// Validars the schema.
        /// </summary>
        /// <param name="requisicao">The requisicao.</param>
        /// <returns>Returns Requisição BP-e retorno</returns>
        public RequisicaoBpeRetorno ValidarSchema(RequisicaoBpeEnvio requisicao)
        {
            // This path validates unconditionally, unlike the send paths, which consult
            // requisicao.ValidarSchema.
            var xmlNfe = this._conversorDeXml.ObterConversorPara(requisicao.versaoSchema).ObterXmlNfeAutorizacao(requisicao, true);
            if (!this.ValidarOXmlDeEnvio(requisicao.NotaFiscalBilhete, xmlNfe, out var retornoError))
            {
                // The result already carries cStat 225 and the validation text in xMotivo; only
                // the flag is added here.
                retornoError.SchemaValido = false;
                return retornoError;
            }

            // A valid result carries no cStat or XML, only the flag and the message.
            return new RequisicaoBpeRetorno { SchemaValido = true, xMotivo = "Schema BP-e TM Válido!" };
        }

        /// <summary>
        /// Pedidos the de autorizacao.
        /// </summary>
        /// <param name="requisicao">The requisicao.</param>
        /// <returns>Returns Requisição BP-e retorno</returns>
        public RequisicaoBpeRetorno PedidoDeAutorizacao(RequisicaoBpeEnvio requisicao)
        {
            // Resolved first so it can be stamped on the connection-error result as well as on the
            // final result.
            var url = this._urlDoServicos.UrlDeAutorizacao(requisicao.cUF, requisicao.tpAmb, requisicao.versao);
            var conversor = this._conversorDeXml.ObterConversorPara(requisicao.versaoSchema);
            var xmlNfe = conversor.ObterXmlNfeAutorizacao(requisicao, true);
            RequisicaoBpeRetorno retornoNfeRecepcao;

            // When the flag is false, the XML is sent without any local schema check.
            var enviarNfe = requisicao.ValidarSchema;
            if (enviarNfe)
            {
                enviarNfe = this.ValidarOXmlDeEnvio(requisicao.NotaFiscalBilhete, xmlNfe, out retornoNfeRecepcao);
                if (!enviarNfe)
                {
                    return retornoNfeRecepcao;
                }
            }

            // Timeout is in milliseconds, so a call waits up to two minutes; the endpoint is
            // addressed directly, with no proxy.
            var bpeRecepcaoTm = new BPeRecepcaoTM.BPeRecepcaoTM
                                    {
                                        Url = url, 
                                        Timeout = 120000, 
                                        Proxy = null, 
                                        UseDefaultCredentials = false, 
                                        SoapVersion = SoapProtocolVersion.Soap12
                                    };
            // The request's certificate is offered for client authentication on the TLS
            // connection.
            bpeRecepcaoTm.ClientCertificates.Add(requisicao.Certificate2);

            System.Xml.XmlNode retorno;
            try
            {
                //AJUSTE DO PADRÃO BP-E
                string xmlBpeGZip64 = xmlNfe.InnerXml.GZip64();
                // The web method receives the whole document as gzip-plus-Base64 text from GZip64
                // rather than as an XML node.
                retorno = bpeRecepcaoTm.bpeRecepcaoTM(xmlBpeGZip64);
            }
            catch (Exception exception)
            {
                // Any exception from compression or from the call ends here, so retorno is never
                // read unassigned; cStat 0 marks that no SEFAZ status was received, and the sent
                // XML is kept on the result.
                return
                    new RequisicaoBpeRetorno
                        {
                            XmlEnvio = xmlNfe.OuterXml,
                            cStat = 0,
                            xMotivo = "Erro na tentativa de conexão com o servidor. Erro: " + exception.Message,
                            DataRet = DateTime.Now,
                            tpAmb = requisicao.tpAmb,
                            versao = requisicao.versao,
                            url = url
                        };
            }

            // The converter sees both the sent XML and the received XML; its CodigoRet drives the
            // next step.
            retornoNfeRecepcao = conversor.ConverterRetornoBpeAutorizacao(xmlNfe.OuterXml, retorno.OuterXml);

            //Retorno == 100(Autorizado o uso da BP-e)
            if (retornoNfeRecepcao.CodigoRet == 100)
            {
                // The proc document pairs the sent BP-e with the reply and is built only for
                // status 100.
                var xml = conversor.ObterXmlProc(requisicao.NotaFiscalBilhete, xmlNfe.OuterXml, retorno.OuterXml);
                retornoNfeRecepcao.XMLProc = xml.OuterXml;
            }

            // Set on every result that reached conversion; the early validation return carries no
            // url.
            retornoNfeRecepcao.url = url;

            return retornoNfeRecepcao;
        }
        

        public RequisicaoBpeRetorno PedidoDeCancelamento(RequisicaoBpeEnvio requisicao)
        {
            var url = this._urlDoServicos.UrlDeRecepcaoEvento(requisicao.cUF, requisicao.tpAmb, requisicao.versao);
            var conversor = this._conversorDeXml.ObterConversorPara(requisicao.versaoSchema);

            // The cancellation event is not schema-validated before sending.
            var xmlNfe = conversor.ObterXmlDoCancelamento(requisicao, true);

            var bpeRecepcaoEvento = new BPeRecepcaoEvento
                                        {
                                            Url = url, 
                                            Timeout = 120000, 
                                            Proxy = null, 
                                            UseDefaultCredentials = false, 
                                            SoapVersion = SoapProtocolVersion.Soap12
                                        };
            bpeRecepcaoEvento.ClientCertificates.Add(requisicao.Certificate2);

            System.Xml.XmlNode retorno;
            try
            {
                // Unlike authorization, the event goes out as the XmlDocument itself, without
                // compression.
                retorno = bpeRecepcaoEvento.bpeRecepcaoEvento(xmlNfe);
            }
            catch(Exception exception)
            {
                return 
                    new RequisicaoBpeRetorno()
                    {
                        XmlEnvio = xmlNfe.OuterXml,
                        cStat = 0,
                        xMotivo = "Erro na tentativa de conexão com o servidor. Erro: " + exception.Message,
                        DataRet = DateTime.Now,
                        tpAmb = requisicao.tpAmb,
                        versao = requisicao.versao,
                        url = url
                    };
            }

            var retornoNfeRecepcao = conversor.ConverterRetornoDoCancelamento(xmlNfe.OuterXml, retorno.OuterXml);

            // Retorno == 135 (Evento registrado e vinculado a BP-e)
            if (retornoNfeRecepcao.cStat == 135)
            {
                // For status 135, the reply XML is replaced by one that combines it with the inner
                // XML of the sent event; other statuses keep the reply as converted.
                var innerXmlCancelamento = xmlNfe.InnerXml;


                string xmlRetorno = conversor.ObterXmlProcEventoCancelamento(retornoNfeRecepcao.XmlRetorno, innerXmlCancelamento);

                retornoNfeRecepcao.XmlRetorno = xmlRetorno;
            }

            retornoNfeRecepcao.url = url;

            return retornoNfeRecepcao;
        }

        public RequisicaoBpeRetorno PedidoDeAutorizacaoEmContingencia(RequisicaoBpeEnvio requisicao)
        {
            // Resolved only to be recorded on the result; no request is made to it.
            var url = this._urlDoServicos.UrlDeAutorizacao(requisicao.cUF, requisicao.tpAmb, requisicao.versao);
            var conversor = this._conversorDeXml.ObterConversorPara(requisicao.versaoSchema);

            var xmlNfe = conversor.ObterXmlNfeAutorizacao(requisicao, true);

            // Validation follows the same flag and returns the same 225 result as the online path.
            if (requisicao.ValidarSchema)
            {
                var enviarNfe = this.ValidarOXmlDeEnvio(requisicao.NotaFiscalBilhete, xmlNfe, out var retornoNfeRecepcao);
                if (!enviarNfe)
                {
                    return retornoNfeRecepcao;
                }
            }

            // Both timestamps use DateTime.Now with the server's own offset.
            string retorno = string.Format(@"
                        <retBPe xmlns=""http://www.portalfiscal.inf.br/bpe"" versao=""1.00"">
                            <tpAmb>{0}</tpAmb>
                            <verAplic>PR-v0.8.8</verAplic>
                            <cStat>100</cStat>
                            <xMotivo>CONTINGÊNCIA Pendente de autorização</xMotivo>
                            <cUF>{1}</cUF>
                            <dhRecbto>{2:yyyy-MM-ddTHH:mm:sszzz}</dhRecbto>
                                <protBPe>
                                    <infProt Id=""DCeCONTINGÊNCIA"">
                                        <tpAmb>{3}</tpAmb>
                                        <verAplic>PR-v0.8.8</verAplic>
                                        <chBPe>{4}</chBPe>
                                        <dhRecbto>{5:yyyy-MM-ddTHH:mm:sszzz}</dhRecbto>
                                        <nProt>0000000000000000</nProt>
                                        <digVal>yFySStacXJm3Xw2zsLV8byf/DHE=</digVal>
                                        <cStat>100</cStat>
                                        <xMotivo>CONTINGÊNCIA Pendente de autorização</xMotivo>
                                    </infProt>
                                </protBPe>
                            </retBPe>", requisicao.NotaFiscalBilhete.Ambiente , requisicao.NotaFiscalBilhete.Uf, DateTime.Now, 
                                            requisicao.NotaFiscalBilhete.Ambiente, requisicao.NotaFiscalBilhete.ChaveDeAcesso, DateTime.Now);

            // The string above is a locally built retBPe with cStat 100, a zero protocol number
            // and a fixed digest, filled with the note's environment, UF and access key. It is
            // converted exactly like a real SEFAZ reply.
            var retornoNfeRecepcao2 = conversor.ConverterRetornoBpeAutorizacao(xmlNfe.OuterXml, retorno);

            //Retorno == 100(Autorizado o uso da BP-e)
            if (retornoNfeRecepcao2.CodigoRet == 100)
            {
                // The proc XML embeds the local reply, so it carries the contingency protocol
                // instead of one returned by a service.
                var xml = conversor.ObterXmlProc(requisicao.NotaFiscalBilhete, xmlNfe.OuterXml, retorno);
                retornoNfeRecepcao2.XMLProc = xml.OuterXml;
            }

            retornoNfeRecepcao2.url = url;

            return retornoNfeRecepcao2;
        }

        /// <summary>
        /// Always builds a rejection-shaped result with cStat 225 and the validator's text as
        /// xMotivo, even when validation passes; callers read it only when the method returns
        /// false.
        /// </summary>
        private bool ValidarOXmlDeEnvio(NotaFiscalBilhete notaFiscalDeTeleComunicacoes, XmlDocument dadosEnvio, out RequisicaoBpeRetorno retornoNfeRecepcao)
        {
            var resultadoValidacao = this._validadorDoXml.ValidaArquivoDeEnvio(notaFiscalDeTeleComunicacoes, dadosEnvio);
            retornoNfeRecepcao =
                   new RequisicaoBpeRetorno
                   {
                       versao = notaFiscalDeTeleComunicacoes.versao,
                       tpAmb = notaFiscalDeTeleComunicacoes.Ambiente,
                       cUF = notaFiscalDeTeleComunicacoes.Uf,
                       cStat = 225,
                       xMotivo = resultadoValidacao.ToString(),
                       XmlEnvio = dadosEnvio.OuterXml
                   };

            // Valid means the validator produced no text at all; a single condensed message, for
            // example, makes this false and becomes xMotivo.
            return resultadoValidacao.Length == 0;
        }
    }
}
