/*
 * Posts one XML document to a SOAP 1.2 endpoint over HTTPS with a client certificate, then
 * extracts the payload of a named response element. The constructor fixes the document,
 * certificate, URL, action and return tag. Executar builds the envelope, sends it and fills
 * RetornoString and RetornoXML, which stay null until it succeeds. Non-event documents travel
 * gzip-compressed and Base64-encoded.
 */
using System;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace GaldeZa.Bpe.Sefaz
{
    public class WebService
    {
        /// <summary>
        /// Kept per instance, so cookies set by the server are sent again if Executar runs more
        /// than once on the same object.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();
        private readonly XmlDocument _xml;
        private readonly X509Certificate2 _certificado;
        private readonly string _url;
        private readonly string _action;
        private readonly bool _evento;

        public string RetornoString { get; set; }
        public string _tagRetorno { get; set; }
        public XmlDocument RetornoXML { get; set; }
        public WebService(XmlDocument xml, X509Certificate2 certificado, string url, string tagRetorno, string action, bool evento = false)
        {
            _tagRetorno = tagRetorno;
            _xml = xml;
            _certificado = certificado;
            _url = url;
            _action = action;
            _evento = evento;
        }

        public void Executar()
        {
            var baseAddress = new Uri(_url);
            var soap = Envelopar(_xml);
            var dados = Encoding.UTF8.GetBytes(soap);
            // These ServicePointManager settings are process-wide and apply to every later request
            // in the application, not only this one.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.ServerCertificateValidationCallback = RetornoValidacao;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            var conexao = (HttpWebRequest)WebRequest.Create(baseAddress);
            conexao.Headers.Add("SOAPAction: " + _action);
            conexao.CookieContainer = _cookies;
            // Timeout is in milliseconds, so this is 60 seconds.
            conexao.Timeout = 60000;
            conexao.ContentType = "application/soap+xml; charset=utf-8;";
            conexao.Method = "POST";
            conexao.ClientCertificates.Add(_certificado);
            // The body is UTF-8, so this must be the byte count written below, not the string
            // length.
            conexao.ContentLength = dados.Length;

            var requisicaoDados = conexao.GetRequestStream();
            requisicaoDados.Write(dados, 0, dados.Length);
            requisicaoDados.Close();

            WebException exWeb = null;
            WebResponse resposta = null;
            try
            {
                // An HTTP error status can still carry a body, such as a SOAP fault. Keeping
                // e.Response lets it be parsed below, and only a failure with no response at all
                // is rethrown at once.
                resposta = (HttpWebResponse)conexao.GetResponse();
            }
            catch (WebException e)
            {
                exWeb = e;
                resposta = e.Response;
                if (e.Response == null)
                {
                    throw e;
                }
            }

            var streamDados = resposta.GetResponseStream();
            var encode = Encoding.GetEncoding("UTF-8");
            var retornoString = new System.IO.StreamReader(streamDados, encode).ReadToEnd();

            var retornoXml = new XmlDocument();
            try
            {
                retornoXml.LoadXml(retornoString);
            }
            catch (XmlException)
            {
                // When the body is not XML after an HTTP error, the original WebException is
                // raised, so callers see the status instead of a parse error.
                if (exWeb != null)
                {
                    throw exWeb;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // A response without the return tag is surfaced whole as the exception message.
            if (retornoXml.GetElementsByTagName(_tagRetorno)[0] == null)
            {
                throw new Exception(retornoXml.InnerXml);
            }

            // Takes the first child of the first matching element. LoadXml above ran with
            // PreserveWhitespace false and dropped whitespace-only nodes, so indentation cannot be
            // that child.
            RetornoString = retornoXml.GetElementsByTagName(_tagRetorno)[0].ChildNodes[0].OuterXml;
            RetornoXML = new XmlDocument { PreserveWhitespace = false };
            RetornoXML.LoadXml(RetornoString);
        }

        private string Envelopar(XmlDocument xml)
        {
            // Events go as plain XML; other documents are gzip-compressed and Base64-encoded, so
            // the element then holds a single text node.
            string _xmlCompactado = _evento ? xml.InnerXml : GZIPCompress(xml);

            var soap = "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" " +
                                      "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                                      "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                      "<soap:Body>" +
                                      "<nfcomDadosMsg xmlns=\"" + _action + "\">" +
                                      _xmlCompactado +
                                      "</nfcomDadosMsg>" +
                                      "</soap:Body>" +
                                      "</soap:Envelope>";

            return soap.Replace("{xmlBody}", _xmlCompactado);
        }

        public string GZIPCompress(XmlDocument xmlDocument)
        {
            string xmlDoc = xmlDocument.InnerXml;
            return GZIPCompress(xmlDoc);
        }

        public string GZIPCompress(string value)
        {
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(value);

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            using (System.IO.Compression.GZipStream zipStream = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress))
            {
                zipStream.Write(buffer, 0, buffer.Length);
            }

            // ms is read only after the using block, because disposing the GZipStream writes the
            // gzip trailer; ToArray still works on the closed MemoryStream.
            return Convert.ToBase64String(ms.ToArray()); //ENVIA OS DADOS COMPACTADOS E CODIFICADOS COM BASE64
        }

        public string GZIPDecompress(string input)
        {
            // Reverses GZIPCompress: Base64 decode, gunzip, then read as UTF-8 text. Null or empty
            // input returns an empty string.
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            System.IO.MemoryStream ms = new System.IO.MemoryStream(Convert.FromBase64String(input));
            return new System.IO.StreamReader(new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress, false)).ReadToEnd();
        }

        private bool RetornoValidacao(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErros)
        {
            // Set as the process-wide callback in Executar; it accepts the server certificate only
            // when the platform reported no policy error.
            return sslPolicyErros == SslPolicyErrors.None;
        }
    }
}
