/*
 * Enumerations that fix the text XmlSerializer writes and accepts for coded fields of the layout.
 * Each XmlEnum attribute maps a member to its wire text, so Item23 is written as "23". Reading
 * text that is not listed throws InvalidOperationException. Fields of these types are value types,
 * so an unset one holds the first member and is still written; an untouched TAmb, for instance,
 * goes out as "1".
 */
namespace GaldeZa.Bpe.Sefaz.NT2025V00113
{
    using System.Xml.Serialization;

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TCodUfIBGE
    {
        [XmlEnum("11")] Item11, [XmlEnum("12")] Item12, [XmlEnum("13")] Item13, [XmlEnum("14")] Item14,
        [XmlEnum("15")] Item15, [XmlEnum("16")] Item16, [XmlEnum("17")] Item17, [XmlEnum("21")] Item21,
        [XmlEnum("22")] Item22, [XmlEnum("23")] Item23, [XmlEnum("24")] Item24, [XmlEnum("25")] Item25,
        [XmlEnum("26")] Item26, [XmlEnum("27")] Item27, [XmlEnum("28")] Item28, [XmlEnum("29")] Item29,
        [XmlEnum("31")] Item31, [XmlEnum("32")] Item32, [XmlEnum("33")] Item33, [XmlEnum("35")] Item35,
        [XmlEnum("41")] Item41, [XmlEnum("42")] Item42, [XmlEnum("43")] Item43, [XmlEnum("50")] Item50,
        [XmlEnum("51")] Item51, [XmlEnum("52")] Item52, [XmlEnum("53")] Item53
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TAmb
    {
        [XmlEnum("1")] Item1,
        [XmlEnum("2")] Item2
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TModBPe
    {
        /// <summary>
        /// With one member, a field of this type can only ever write "63", and any other value
        /// fails on read.
        /// </summary>
        [XmlEnum("63")] Item63
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TBPeInfBPeIdeModal
    {
        [XmlEnum("1")] Item1,
        [XmlEnum("3")] Item3,
        [XmlEnum("4")] Item4
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TBPeTMInfBPeIdeTpEmis
    {
        [XmlEnum("1")] Item1,
        [XmlEnum("2")] Item2
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TTipoBPeTM
    {
        [XmlEnum("4")] Item4
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TEnteGov
    {
        [XmlEnum("1")] Item1,
        [XmlEnum("2")] Item2,
        [XmlEnum("3")] Item3,
        [XmlEnum("4")] Item4
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TBPeTMInfBPeEmitCRT
    {
        [XmlEnum("1")] Item1,
        [XmlEnum("2")] Item2,
        [XmlEnum("3")] Item3,
        [XmlEnum("4")] Item4
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TImpICMS00CST
    {
        [XmlEnum("00")] Item00
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TImpICMS20CST
    {
        [XmlEnum("20")] Item20
    }

    /// <summary>
    /// Four CST codes share the one ICMS45 group; the chosen member decides which code is written.
    /// </summary>
    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TImpICMS45CST
    {
        [XmlEnum("40")] Item40,
        [XmlEnum("41")] Item41,
        [XmlEnum("45")] Item45,
        [XmlEnum("51")] Item51
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TImpICMS90CST
    {
        [XmlEnum("90")] Item90
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TImpICMSSNCST
    {
        /// <summary>
        /// The simplified-regime group can carry only CST 90.
        /// </summary>
        [XmlEnum("90")] Item90
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum TImpICMSSNIndSN
    {
        [XmlEnum("1")] Item1
    }

    [XmlType(Namespace = SerializacaoDeXml.Namespace)]
    public enum evCancBPeDescEvento
    {
        /// <summary>
        /// There is no XmlEnum here, so the text written and expected is the member name itself,
        /// Cancelamento.
        /// </summary>
        Cancelamento
    }
}
