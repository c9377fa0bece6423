/*
 * Serializable classes for an event about a BP-e, for the authority's reply and for the pair kept
 * together. TEvento wraps infEvento and its Signature. detEvento carries the event body as a raw
 * XmlElement, so a body such as evCancBPe is serialized on its own and then placed in Any.
 * TRetEvento is the reply, and TProcEvento holds one event with its reply.
 */
namespace GaldeZa.Bpe.Sefaz.NT2025V00113
{
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// An event of a BP-e, signed on infEvento.
    /// </summary>
    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    [XmlRoot("eventoBPe", Namespace = SerializacaoDeXml.Namespace)]
    public class TEvento
    {
        public TEventoInfEvento infEvento { get; set; }

        /// <summary>
        /// Kept as raw XML so the signature over infEvento survives reading and rewriting
        /// unchanged.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = SerializacaoDeXml.NamespaceDaAssinatura)]
        public XmlElement Signature { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TEventoInfEvento
    {
        /// <summary>
        /// All event fields are plain strings, including tpAmb, unlike the enum used in infBPe, so
        /// values are written exactly as given.
        /// </summary>
        public string cOrgao { get; set; }
        public string tpAmb { get; set; }
        public string CNPJ { get; set; }
        public string chBPe { get; set; }
        public string dhEvento { get; set; }
        public string tpEvento { get; set; }
        public string nSeqEvento { get; set; }
        public TEventoInfEventoDetEvento detEvento { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TEventoInfEventoDetEvento
    {
        /// <summary>
        /// XmlAnyElement accepts an element of any name or namespace, so the body's type is fixed
        /// by whoever fills it, not by this class.
        /// </summary>
        [XmlAnyElement]
        public XmlElement Any { get; set; }

        [XmlAttribute]
        public string versaoEvento { get; set; }
    }

    /// <summary>
    /// Has its own XmlRoot, so it can be serialized as a standalone evCancBPe element before it
    /// goes into detEvento.Any.
    /// </summary>
    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    [XmlRoot("evCancBPe", Namespace = SerializacaoDeXml.Namespace)]
    public class evCancBPe
    {
        public evCancBPeDescEvento descEvento { get; set; }
        /// <summary>
        /// nProt and xJust are free strings, written as given; a null one is omitted.
        /// </summary>
        public string nProt { get; set; }
        public string xJust { get; set; }
    }

    /// <summary>
    /// The authority's reply to an event.
    /// </summary>
    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    [XmlRoot("retEventoBPe", Namespace = SerializacaoDeXml.Namespace)]
    public class TRetEvento
    {
        public TRetEventoInfEvento infEvento { get; set; }

        [XmlAnyElement("Signature", Namespace = SerializacaoDeXml.NamespaceDaAssinatura)]
        public XmlElement Signature { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TRetEventoInfEvento
    {
        public string tpAmb { get; set; }
        public string verAplic { get; set; }
        public string cOrgao { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string chBPe { get; set; }
        public string tpEvento { get; set; }
        public string xEvento { get; set; }
        public string nSeqEvento { get; set; }
        public string dhRegEvento { get; set; }
        public string nProt { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    [XmlRoot("procEventoBPe", Namespace = SerializacaoDeXml.Namespace)]
    public class TProcEvento
    {
        /// <summary>
        /// The property names match the root names of TEvento and TRetEvento, so the nested
        /// elements come out as eventoBPe and retEventoBPe.
        /// </summary>
        public TEvento eventoBPe { get; set; }
        public TRetEvento retEventoBPe { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
