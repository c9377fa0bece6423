/*
 * Classes that read the authorisation reply and build the archived ticket. TRetBPe carries the
 * status and, when present, protBPe with infProt, an optional infFisco and a raw Signature.
 * bpeTMProc then holds the TBPeTM next to that protBPe.
 */
namespace GaldeZa.Bpe.Sefaz.NT2025V00113
{
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// The authority's reply to an authorisation.
    /// </summary>
    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    [XmlRoot("retBPe", Namespace = SerializacaoDeXml.Namespace)]
    public class TRetBPe
    {
        /// <summary>
        /// tpAmb and cUF are enums, so a reply holding a value they do not list fails to
        /// deserialize.
        /// </summary>
        public TAmb tpAmb { get; set; }
        public TCodUfIBGE cUF { get; set; }
        public string verAplic { get; set; }
        /// <summary>
        /// cStat is a string, so compare it as text.
        /// </summary>
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string dhRecbto { get; set; }
        /// <summary>
        /// This is null when the reply has no protBPe element.
        /// </summary>
        public TProtBPe protBPe { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TProtBPe
    {
        public TProtBPeInfProt infProt { get; set; }
        public TProtBPeInfFisco infFisco { get; set; }

        [XmlAnyElement("Signature", Namespace = SerializacaoDeXml.NamespaceDaAssinatura)]
        public XmlElement Signature { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TProtBPeInfProt
    {
        public TAmb tpAmb { get; set; }
        public string verAplic { get; set; }
        public string chBPe { get; set; }
        public string dhRecbto { get; set; }
        public string nProt { get; set; }
        public string digVal { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TProtBPeInfFisco
    {
        public string cMsg { get; set; }
        public string xMsg { get; set; }
    }

    /// <summary>
    /// The authorised ticket with its protocol.
    /// </summary>
    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    [XmlRoot("bpeTMProc", Namespace = SerializacaoDeXml.Namespace)]
    public class bpeTMProc
    {
        public TBPeTM BPeTM { get; set; }
        public TProtBPe protBPe { get; set; }

        /// <summary>
        /// Because of the initializer, a new bpeTMProc writes versao 1.00 unless changed. Reading
        /// XML without the attribute also keeps 1.00.
        /// </summary>
        [XmlAttribute]
        public string versao { get; set; } = "1.00";
    }
}
