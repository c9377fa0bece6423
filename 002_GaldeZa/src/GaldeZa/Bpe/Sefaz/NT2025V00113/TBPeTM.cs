/*
 * Object model of the BP-e TM document, which XmlSerializer writes to XML and reads back, all in
 * the layout's namespace. TBPeTM is the root. Its infBPe nests identification, issuer, detail
 * groups with per-line taxes, totals, authorised downloaders, extra information and technical
 * contact, and the classes mirror that element tree one to one. Amounts and dates are strings, so
 * their format is set entirely by whoever fills them. XmlSerializer leaves out null strings and
 * null objects but always writes enum fields. Element order on the wire follows the order in which
 * the properties are declared.
 */
namespace GaldeZa.Bpe.Sefaz.NT2025V00113
{
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// The BP-e TM, signed on infBPe; the Signature is kept as raw XML so it survives a round
    /// trip.
    /// </summary>
    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    [XmlRoot("BPeTM", Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTM
    {
        public TBPeTMInfBPe infBPe { get; set; }

        /// <summary>
        /// Kept as an XmlElement so the signature is copied untouched on read and write. Only an
        /// element named Signature in the XML-DSig namespace is captured here.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = SerializacaoDeXml.NamespaceDaAssinatura)]
        public XmlElement Signature { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPe
    {
        public TBPeTMInfBPeIde ide { get; set; }
        public TBPeTMInfBPeEmit emit { get; set; }
        /// <summary>
        /// XmlElement on an array writes one detBPeTM element per item with no wrapper. A null or
        /// empty array writes nothing, and reading XML with none of these elements leaves the array
        /// null.
        /// </summary>
        [XmlElement("detBPeTM")]
        public TBPeTMInfBPeDetBPeTM[] detBPeTM { get; set; }
        public TBPeTMInfBPeTotal total { get; set; }
        /// <summary>
        /// The same flat-array rule applies here: each entry becomes its own autXML element.
        /// </summary>
        [XmlElement("autXML")]
        public TBPeTMInfBPeAutXML[] autXML { get; set; }
        public TBPeTMInfBPeInfAdic infAdic { get; set; }
        public TRespTec infRespTec { get; set; }

        [XmlAttribute]
        public string versao { get; set; }

        /// <summary>
        /// Id is written as an attribute of infBPe, the element the Signature covers.
        /// </summary>
        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPeIde
    {
        /// <summary>
        /// None of these enums has a Specified companion, so all are always emitted. A fresh ide
        /// writes cUF, tpAmb, mod, modal, tpEmis and tpBPe as each enum's first value.
        /// </summary>
        public TCodUfIBGE cUF { get; set; }
        public TAmb tpAmb { get; set; }
        public TModBPe mod { get; set; }
        public string serie { get; set; }
        public string nBP { get; set; }
        public string cBP { get; set; }
        public string cDV { get; set; }
        public TBPeInfBPeIdeModal modal { get; set; }
        /// <summary>
        /// Date-times travel as preformatted strings; nothing here converts or checks them.
        /// </summary>
        public string dhEmi { get; set; }
        public string dCompet { get; set; }
        public TBPeTMInfBPeIdeTpEmis tpEmis { get; set; }
        public string verProc { get; set; }
        public TTipoBPeTM tpBPe { get; set; }
        public string CFOP { get; set; }
        public string dhCont { get; set; }
        public string xJust { get; set; }
        /// <summary>
        /// When this is null, the gCompraGov group is not written.
        /// </summary>
        public TCompraGovReduzido gCompraGov { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TCompraGovReduzido
    {
        /// <summary>
        /// tpEnteGov is a value type, so whenever gCompraGov is present this element is present
        /// too.
        /// </summary>
        public TEnteGov tpEnteGov { get; set; }
        public string pRedutor { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPeEmit
    {
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string IEST { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        public string IM { get; set; }
        public string CNAE { get; set; }
        public TBPeTMInfBPeEmitCRT CRT { get; set; }
        public TEndeEmi enderEmit { get; set; }
        public string TAR { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TEndeEmi
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public string cMun { get; set; }
        public string xMun { get; set; }
        public string CEP { get; set; }
        public string UF { get; set; }
        public string fone { get; set; }
        public string email { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPeDetBPeTM
    {
        public string UFIniViagem { get; set; }
        public string UFFimViagem { get; set; }
        /// <summary>
        /// Follows the XmlSerializer Specified convention. While this is false, UFFimViagem is not
        /// written even if it holds text, and reading XML that contains UFFimViagem sets it to
        /// true. For example, UFFimViagem = "SP" with this flag false yields no UFFimViagem
        /// element.
        /// </summary>
        [XmlIgnore]
        public bool UFFimViagemSpecified { get; set; }
        public string placa { get; set; }
        public string prefixo { get; set; }
        public string idEqpCont { get; set; }
        /// <summary>
        /// Each trip line becomes its own det element inside detBPeTM.
        /// </summary>
        [XmlElement("det")]
        public TBPeTMInfBPeDetBPeTMDet[] det { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPeDetBPeTMDet
    {
        public string cMunIni { get; set; }
        public string cMunFim { get; set; }
        public string nContInicio { get; set; }
        public string nContFim { get; set; }
        public string qPass { get; set; }
        public string vBP { get; set; }
        public string nViagem { get; set; }
        /// <summary>
        /// Holds the ICMS group and the IBS/CBS group of one line; either is left out when null.
        /// </summary>
        public TBPeTMInfBPeDetBPeTMDetImp imp { get; set; }
        [XmlElement("Comp")]
        public TBPeTMInfBPeDetBPeTMDetComp[] Comp { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPeDetBPeTMDetComp
    {
        public string xNome { get; set; }
        public string qComp { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPeDetBPeTMDetImp
    {
        public TImp ICMS { get; set; }
        public TTribBPe IBSCBS { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TImp
    {
        /// <summary>
        /// The runtime type of Item picks the element name, so a TImpICMS20 instance is written as
        /// ICMS20 and reading ICMS45 creates a TImpICMS45. An object of an unlisted type makes
        /// serialization throw, and null writes no group.
        /// </summary>
        [XmlElement("ICMS00", typeof(TImpICMS00))]
        [XmlElement("ICMS20", typeof(TImpICMS20))]
        [XmlElement("ICMS45", typeof(TImpICMS45))]
        [XmlElement("ICMS90", typeof(TImpICMS90))]
        [XmlElement("ICMSSN", typeof(TImpICMSSN))]
        public object Item { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TImpICMS00
    {
        /// <summary>
        /// Because each CST enum has a single member, each group can carry only its own code;
        /// ICMS00 always writes CST 00.
        /// </summary>
        public TImpICMS00CST CST { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TImpICMS20
    {
        public TImpICMS20CST CST { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string vICMSDeson { get; set; }
        public string cBenef { get; set; }
        public string pRedBC { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TImpICMS45
    {
        public TImpICMS45CST CST { get; set; }
        public string vICMSDeson { get; set; }
        public string cBenef { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TImpICMS90
    {
        public TImpICMS90CST CST { get; set; }
        public string pRedBC { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string vCred { get; set; }
        public string vICMSDeson { get; set; }
        public string cBenef { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TImpICMSSN
    {
        public TImpICMSSNCST CST { get; set; }
        public TImpICMSSNIndSN indSN { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TTribBPe
    {
        /// <summary>
        /// Unlike the ICMS groups, the IBS/CBS CST is free text, so any code passes through
        /// unchecked.
        /// </summary>
        public string CST { get; set; }
        public string cClassTrib { get; set; }
        public TCIBS gIBSCBS { get; set; }
        /// <summary>
        /// This group is optional; null omits gEstornoCred.
        /// </summary>
        public TEstornoCred gEstornoCred { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TCIBS
    {
        public string vBC { get; set; }
        public string vIBS { get; set; }
        /// <summary>
        /// gCBS, gIBSUF and gIBSMun each carry a rate, a value and an optional gRed reduction of
        /// the shared type TRed.
        /// </summary>
        public TCIBSGCBS gCBS { get; set; }
        public TCIBSGIBSUF gIBSUF { get; set; }
        public TCIBSGIBSMun gIBSMun { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TCIBSGCBS
    {
        public string pCBS { get; set; }
        public string vCBS { get; set; }
        public TRed gRed { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TCIBSGIBSUF
    {
        public string pIBSUF { get; set; }
        public string vIBSUF { get; set; }
        public TRed gRed { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TCIBSGIBSMun
    {
        public string pIBSMun { get; set; }
        public string vIBSMun { get; set; }
        public TRed gRed { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TRed
    {
        public string pRedAliq { get; set; }
        public string pAliqEfet { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TEstornoCred
    {
        public string vIBSEstCred { get; set; }
        public string vCBSEstCred { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPeTotal
    {
        /// <summary>
        /// Totals are strings as well; nothing here checks that they equal the sum of the detail
        /// lines.
        /// </summary>
        public string qPass { get; set; }
        public string vBP { get; set; }
        public TBPeTMInfBPeTotalICMSTot ICMSTot { get; set; }
        public TIBSCBSTot IBSCBSTot { get; set; }
        public string vTotDFe { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPeTotalICMSTot
    {
        public string vBC { get; set; }
        public string vICMS { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TIBSCBSTot
    {
        public string vBCIBSCBS { get; set; }
        public TIBSCBSTotGIBS gIBS { get; set; }
        public TIBSCBSTotGCBS gCBS { get; set; }
        /// <summary>
        /// Reuses TEstornoCred, the same shape as the per-line credit reversal group.
        /// </summary>
        public TEstornoCred gEstornoCred { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TIBSCBSTotGIBS
    {
        public TIBSCBSTotGIBSGIBSUF gIBSUF { get; set; }
        public TIBSCBSTotGIBSGIBSMun gIBSMun { get; set; }
        public string vIBS { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TIBSCBSTotGIBSGIBSUF
    {
        public string vDif { get; set; }
        public string vDevTrib { get; set; }
        public string vIBSUF { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TIBSCBSTotGIBSGIBSMun
    {
        public string vDif { get; set; }
        public string vDevTrib { get; set; }
        public string vIBSMun { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TIBSCBSTotGCBS
    {
        public string vDif { get; set; }
        public string vDevTrib { get; set; }
        public string vCBS { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPeAutXML
    {
        /// <summary>
        /// A choice between CNPJ and CPF that share the string type. The serializer cannot tell
        /// them apart by type, so it reads ItemElementName instead.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        /// <summary>
        /// Decides the element name on write and is filled in on read. Its default is CNPJ, the
        /// first member, so a CPF value written without setting this comes out as a CNPJ element.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType4 ItemElementName { get; set; }
    }

    /// <summary>
    /// IncludeInSchema false keeps this helper enum out of generated schemas; it only names the
    /// choice.
    /// </summary>
    [XmlType(Namespace = SerializacaoDeXml.Namespace, IncludeInSchema = false)]
    public enum ItemChoiceType4
    {
        CNPJ,
        CPF
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TBPeTMInfBPeInfAdic
    {
        public string infAdFisco { get; set; }
        public string infCpl { get; set; }
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public class TRespTec
    {
        public string CNPJ { get; set; }
        public string xContato { get; set; }
        public string email { get; set; }
        public string fone { get; set; }
    }
}
