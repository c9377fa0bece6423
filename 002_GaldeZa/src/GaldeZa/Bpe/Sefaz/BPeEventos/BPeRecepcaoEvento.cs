/*
 * SOAP client for the BP-e event reception service. The caller passes the event message as an
 * XmlNode and gets the reply body back as an XmlNode.
 */
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace GaldeZa.Bpe.Sefaz.BPeEventos
{
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "BPeRecepcaoEventoSoap12", Namespace = "http://www.portalfiscal.inf.br/bpe/wsdl/BPeRecepcaoEvento")]
    public class BPeRecepcaoEvento : SoapHttpClientProtocol
    {
        public BPeRecepcaoEvento()
        {
            // Matches the Soap12 binding declared on the class; without this line the proxy would
            // send SOAP 1.1.
            SoapVersion = SoapProtocolVersion.Soap12;
        }

        [SoapDocumentMethod("http://www.portalfiscal.inf.br/bpe/wsdl/BPeRecepcaoEvento/bpeRecepcaoEvento", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("bpeResultMsg", Namespace = "http://www.portalfiscal.inf.br/bpe/wsdl/BPeRecepcaoEvento", IsNullable = true)]
        public XmlNode bpeRecepcaoEvento([XmlElement(Namespace = "http://www.portalfiscal.inf.br/bpe/wsdl/BPeRecepcaoEvento")] XmlNode bpeDadosMsg)
        {
            // With bare literal style the node becomes the body's bpeDadosMsg element. Invoke
            // returns an array whose first element is the deserialized bpeResultMsg reply.
            var results = Invoke("bpeRecepcaoEvento", new object[] { bpeDadosMsg });
            return (XmlNode)results[0];
        }
    }
}
