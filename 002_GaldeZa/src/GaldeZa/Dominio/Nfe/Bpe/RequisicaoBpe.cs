/*
 * These classes carry the data into and out of a BP-e exchange with SEFAZ. A RequisicaoBpeEnvio
 * holds what a call needs: schema and layout versions, state, environment, certificate, and the
 * note or a ready XML. The example reuses one request for the cancellation by filling ProcXml,
 * Protocolo, Motivo and DataEvento from the authorisation's reply. A RequisicaoBpeRetorno holds
 * the reply's status and texts, the XML sent and received, and the Protocolo when the reply
 * carries one.
 */
namespace GaldeZa.Dominio.Nfe.Bpe
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using GaldeZa.Dominio.Bpe.Mapper;
    using GaldeZa.Dominio.Sbo;

    public class RequisicaoBpeEnvio
    {
        public string versaoSchema { get; set; }
        public string versao { get; set; }
        public short cUF { get; set; }
        public short tpAmb { get; set; }
        public bool ValidarSchema { get; set; }
        public X509Certificate2 Certificate2 { get; set; }
        public NotaFiscalBilhete NotaFiscalBilhete { get; set; }
        /// <summary>
        /// Starts as an empty configuration, so a new request never holds null here unless it is
        /// set to null.
        /// </summary>
        public ConfiguracaoDoEmitente ConfiguracaoDoEmitente { get; set; } = new ConfiguracaoDoEmitente();
        public string XmlDeEnvioManual { get; set; }
        public string XmlContingencia { get; set; }

        /// <summary>
        /// For a cancellation: the authorised proc XML, its protocol number, the reason and the
        /// moment of the event.
        /// </summary>
        public string ProcXml { get; set; }
        public string Protocolo { get; set; }
        public string Motivo { get; set; }
        public DateTime DataEvento { get; set; }
    }

    public class RequisicaoBpeRetorno
    {
        public bool SchemaValido { get; set; }
        public short tpAmb { get; set; }
        public short cUF { get; set; }
        public string verAplic { get; set; }
        public short cStat { get; set; }
        public string xMotivo { get; set; }
        public string versao { get; set; }
        /// <summary>
        /// Nullable, unlike cStat, so a missing message code stays apart from a code of 0.
        /// </summary>
        public short? cMsg { get; set; }
        public string xMsg { get; set; }
        public DateTime? DataRet { get; set; }
        public string XmlEnvio { get; set; }
        public string XmlRetorno { get; set; }
        public string XMLProc { get; set; }
        public string url { get; set; }
        /// <summary>
        /// A reply with a protocol is judged by it. For example, a reply whose own cStat is 104 and
        /// whose protocol has cStat 100 gives CodigoRet 100.
        /// </summary>
        public Protocolo Protocolo { get; set; }

        /// <summary>
        /// The protocol's status when the reply carries one, else the reply's own.
        /// </summary>
        public short CodigoRet => Protocolo?.cStat ?? cStat;
    }

    public class Protocolo
    {
        public string Id { get; set; }
        public short tpAmb { get; set; }
        public string verAplic { get; set; }
        public string chBpe { get; set; }
        public DateTime? dhRecbto { get; set; }
        public string nProt { get; set; }
        public string digVal { get; set; }
        public short cStat { get; set; }
        public string xMotivo { get; set; }
    }
}
