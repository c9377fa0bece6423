// The library's example: what the add-on's invoice screens do with a BP-e TM. It validates the
// XML file named on the command line, sends it for authorisation and, when authorised, cancels it,
// all against the SEFAZ stand-in.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using GaldeZa.Bpe.Sefaz.Properties;
using GaldeZa.Bpe.UI;
using GaldeZa.Dominio.Bpe.Mapper;
using GaldeZa.Dominio.Bpe.Sefaz;
using GaldeZa.Dominio.Nfe.Bpe;
using Ninject;
using Sefaz;

namespace Exemplo
{
    public static class Program
    {
        /// <summary>
        /// The BP-e layout namespace. A file in another namespace finds no cUF, and the lookup at
        /// [0] yields null, which fails.
        /// </summary>
        private const string Bpe = "http://www.portalfiscal.inf.br/bpe";

        public static int Main(string[] args)
        {
            using (var sefaz = new ServidorDaSefaz())
            {
                Settings.Default.UrlDaSefaz = sefaz.Url;

                var xml = new XmlDocument();
                // args[0] is required; with no argument, the indexing throws before anything is
                // sent.
                xml.Load(args[0]);
                // The access key is the infBPe Id with "BPe" removed; for example, Id "BPe4321"
                // gives "4321".
                var nota = new NotaFiscalBilhete
                {
                    versao = "1.00",
                    versaoSchema = "NT2025V00113",
                    Uf = short.Parse(xml.GetElementsByTagName("cUF", Bpe)[0].InnerText),
                    Ambiente = short.Parse(xml.GetElementsByTagName("tpAmb", Bpe)[0].InnerText),
                    ChaveDeAcesso = ((XmlElement)xml.GetElementsByTagName("infBPe", Bpe)[0]).GetAttribute("Id").Replace("BPe", string.Empty)
                };
                // Versions, state and environment are copied from the note. The certificate file
                // is loaded from the program's folder. XmlDeEnvioManual carries the file's text
                // exactly as read.
                var requisicao = new RequisicaoBpeEnvio
                {
                    versaoSchema = nota.versaoSchema,
                    versao = nota.versao,
                    cUF = nota.Uf,
                    tpAmb = nota.Ambiente,
                    ValidarSchema = true,
                    Certificate2 = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certificado-de-teste.pfx"), "1234"),
                    NotaFiscalBilhete = nota,
                    XmlDeEnvioManual = File.ReadAllText(args[0])
                };
                // Resolved from AppBpeModule's shared kernel, so that kernel's bindings decide
                // which communicator runs.
                var comunicador = AppBpeModule.Instance.Get<IComunicadorDaSefazDaBpe>();

                var schema = comunicador.ValidarSchema(requisicao);
                Console.WriteLine("Schema: " + schema.xMotivo);
                // Exit code 1 marks any step that fails; only a completed cancellation gives 0.
                if (!schema.SchemaValido)
                    return 1;

                var autorizacao = comunicador.PedidoDeAutorizacao(requisicao);
                Console.WriteLine($"Autorização: {autorizacao.CodigoRet} {autorizacao.Protocolo?.xMotivo ?? autorizacao.xMotivo} nProt {autorizacao.Protocolo?.nProt}");
                // CodigoRet uses the protocol's status when there is one. Only 100 lets the run go
                // on to the cancellation.
                if (autorizacao.CodigoRet != 100)
                    return 1;

                // The cancellation reuses the same request, now carrying the authorisation's proc
                // XML and protocol number, and local time as the event's moment.
                requisicao.ProcXml = autorizacao.XMLProc;
                requisicao.Protocolo = autorizacao.Protocolo.nProt;
                requisicao.Motivo = "Cancelamento de exemplo do bilhete emitido";
                requisicao.DataEvento = DateTime.Now;
                var cancelamento = comunicador.PedidoDeCancelamento(requisicao);
                Console.WriteLine($"Cancelamento: {cancelamento.cStat} {cancelamento.xMotivo}");
                // The cancellation is judged by the reply's own cStat, not by CodigoRet, and only
                // 135 counts as success.
                return cancelamento.cStat == 135 ? 0 : 1;
            }
        }
    }
}
