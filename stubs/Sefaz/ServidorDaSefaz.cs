// Stand-in for the tax authority's (SEFAZ) BP-e web services, which can't be reached here: a small
// SOAP 1.2 server on 127.0.0.1 at a free port, started in-process. bpeRecepcaoTM takes the
// Base64 gzip ticket, checks its signature and the check digit of its key, and authorises it or
// rejects it; bpeRecepcaoEvento cancels (110111) a key it authorised, given that key's protocol.
// Every answer is computed from the request; what it authorised is remembered while it runs.
namespace Sefaz
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Threading;
    using System.Xml;

    public sealed class ServidorDaSefaz : IDisposable
    {
        private const string Bpe = "http://www.portalfiscal.inf.br/bpe";
        private const string Soap = "http://www.w3.org/2003/05/soap-envelope";
        private const string VerAplic = "SEFAZ-LOCAL-1.0";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _autorizados = new Dictionary<string, string>();
        private long _sequencia;

        public ServidorDaSefaz()
        {
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            var porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();

            Url = "http://127.0.0.1:" + porta + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public string Url { get; }

        /// <summary>
        /// How many requests reached the server.
        /// </summary>
        public int Requisicoes { get; private set; }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Atender()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string resposta;
                lock (_autorizados)
                {
                    Requisicoes++;
                    resposta = Responder(new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd());
                }

                var dados = Encoding.UTF8.GetBytes(resposta);
                contexto.Response.ContentType = "application/soap+xml; charset=utf-8";
                contexto.Response.ContentLength64 = dados.Length;
                contexto.Response.OutputStream.Write(dados, 0, dados.Length);
                contexto.Response.Close();
            }
        }

        /// <summary>
        /// The body's message holds either XML (an event) or a Base64 gzip document; the answer
        /// goes back in the matching ...ResultMsg element of the same namespace.
        /// </summary>
        private string Responder(string envelope)
        {
            var soap = new XmlDocument();
            soap.LoadXml(envelope);
            var mensagem = (XmlElement)soap.GetElementsByTagName("Body", Soap)[0].FirstChild;

            var documento = new XmlDocument { PreserveWhitespace = true };
            if (mensagem.FirstChild is XmlElement elemento)
                documento.AppendChild(documento.ImportNode(elemento, true));
            else
                documento.LoadXml(Descompactar(mensagem.InnerText.Trim()));

            var retorno = documento.DocumentElement.LocalName == "eventoBPe" ? Evento(documento) : Autorizacao(documento);
            var resultado = mensagem.LocalName.Replace("DadosMsg", "ResultMsg");
            return "<soap:Envelope xmlns:soap=\"" + Soap + "\"><soap:Body><" + resultado + " xmlns=\"" + mensagem.NamespaceURI + "\">"
                + retorno + "</" + resultado + "></soap:Body></soap:Envelope>";
        }

        private string Autorizacao(XmlDocument bpe)
        {
            var chave = Valor(bpe, "infBPe", "Id").Replace("BPe", string.Empty);
            var cUF = Valor(bpe, "cUF");
            var tpAmb = Valor(bpe, "tpAmb");
            var inicio = "<retBPe xmlns=\"" + Bpe + "\" versao=\"1.00\"><tpAmb>" + tpAmb + "</tpAmb><cUF>" + cUF + "</cUF><verAplic>" + VerAplic + "</verAplic>";

            // Only the signature, the check digit of the key and a repeated key are checked here;
            // SEFAZ also validates the document against its schema and rejects a key whose parts
            // don't match the document's own fields.
            var rejeicao = !AssinaturaValida(bpe) ? "297|Rejeição: Assinatura difere do calculado"
                : !ChaveValida(chave) ? "253|Rejeição: Digito Verificador da chave de acesso composta inválida"
                : _autorizados.ContainsKey(chave) ? "204|Rejeição: Duplicidade de BP-e"
                : null;
            if (rejeicao != null)
            {
                var partes = rejeicao.Split('|');
                return inicio + "<cStat>" + partes[0] + "</cStat><xMotivo>" + partes[1] + "</xMotivo></retBPe>";
            }

            var nProt = NovoProtocolo(cUF);
            _autorizados[chave] = nProt;
            return inicio + "<cStat>100</cStat><xMotivo>Autorizado o uso do BP-e</xMotivo><dhRecbto>" + Agora() + "</dhRecbto>"
                + "<protBPe versao=\"1.00\"><infProt Id=\"BPe" + nProt + "\"><tpAmb>" + tpAmb + "</tpAmb><verAplic>" + VerAplic + "</verAplic>"
                + "<chBPe>" + chave + "</chBPe><dhRecbto>" + Agora() + "</dhRecbto><nProt>" + nProt + "</nProt>"
                + "<digVal>" + bpe.GetElementsByTagName("DigestValue", SignedXml.XmlDsigNamespaceUrl)[0].InnerText + "</digVal>"
                + "<cStat>100</cStat><xMotivo>Autorizado o uso do BP-e</xMotivo></infProt></protBPe></retBPe>";
        }

        private string Evento(XmlDocument evento)
        {
            var chave = Valor(evento, "chBPe");
            var cOrgao = Valor(evento, "cOrgao");
            var tpEvento = Valor(evento, "tpEvento");
            string nProt = null;

            var rejeicao = !AssinaturaValida(evento) ? "297|Rejeição: Assinatura difere do calculado"
                : tpEvento != "110111" ? "491|Rejeição: O tpEvento informado inválido"
                : !_autorizados.TryGetValue(chave, out var autorizado) ? "217|Rejeição: BP-e não consta na base de dados da SEFAZ"
                : autorizado == "CANCELADO" ? "218|Rejeição: BP-e já está cancelado na base de dados da SEFAZ"
                : autorizado != Valor(evento, "nProt") ? "222|Rejeição: Protocolo de Autorização de Uso difere do cadastrado"
                : null;
            if (rejeicao == null)
            {
                _autorizados[chave] = "CANCELADO";
                nProt = NovoProtocolo(cOrgao);
            }

            var status = (rejeicao ?? "135|Evento registrado e vinculado a BP-e").Split('|');
            return "<retEventoBPe xmlns=\"" + Bpe + "\" versao=\"1.00\"><infEvento><tpAmb>" + Valor(evento, "tpAmb") + "</tpAmb><verAplic>" + VerAplic + "</verAplic>"
                + "<cOrgao>" + cOrgao + "</cOrgao><cStat>" + status[0] + "</cStat><xMotivo>" + status[1] + "</xMotivo><chBPe>" + chave + "</chBPe>"
                + "<tpEvento>" + tpEvento + "</tpEvento><xEvento>Cancelamento</xEvento><nSeqEvento>" + Valor(evento, "nSeqEvento") + "</nSeqEvento>"
                + "<dhRegEvento>" + Agora() + "</dhRegEvento>" + (nProt == null ? string.Empty : "<nProt>" + nProt + "</nProt>") + "</infEvento></retEventoBPe>";
        }

        private static string Valor(XmlDocument documento, string elemento, string atributo = null)
        {
            var no = (XmlElement)documento.GetElementsByTagName(elemento, Bpe)[0];
            return no == null ? string.Empty : atributo == null ? no.InnerText : no.GetAttribute(atributo);
        }

        private static bool AssinaturaValida(XmlDocument documento)
        {
            var assinaturas = documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (assinaturas.Count != 1)
                return false;

            var assinatura = new SignedXml(documento);
            assinatura.LoadXml((XmlElement)assinaturas[0]);
            try
            {
                // CheckSignature() with no arguments verifies against the key carried in the
                // signature itself, so any signature that matches its own key passes; SEFAZ also
                // requires the signing certificate to chain to ICP-Brasil, which this stub never
                // checks.
                return assinatura.CheckSignature();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 44 digits whose last one is the modulo-11 digit of the other 43 (weights 2 to 9 from
        /// the right; remainders 0 and 1 give 0).
        /// </summary>
        private static bool ChaveValida(string chave)
        {
            if (chave.Length != 44 || !chave.All(char.IsDigit))
                return false;

            var soma = 0;
            for (int i = 42, peso = 2; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (chave[i] - '0') * peso;

            var resto = soma % 11;
            return chave[43] - '0' == (resto < 2 ? 0 : 11 - resto);
        }

        private string NovoProtocolo(string cUF)
        {
            return cUF.PadLeft(2, '0') + DateTime.Now.ToString("yy") + (++_sequencia).ToString("D11");
        }

        private static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        private static string Descompactar(string base64)
        {
            using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress))
            using (var leitor = new StreamReader(zip, Encoding.UTF8))
            {
                return leitor.ReadToEnd();
            }
        }
    }
}
