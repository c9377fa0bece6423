/*
 * Turns layout objects into XML text and reads them back.
 */
namespace GaldeZa.Bpe.Sefaz.NT2025V00113
{
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using GaldeZa.Tipos;

    public static class SerializacaoDeXml
    {
        public const string Namespace = "http://www.portalfiscal.inf.br/bpe";
        public const string NamespaceDaAssinatura = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>
        /// One line, no declaration, the layout's namespace as the default one.
        /// </summary>
        public static string ClasseParaXmlString<T>(T objeto)
        {
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the layout namespace writes it as the default xmlns. It
            // also stops the serializer from adding its xsi and xsd declarations.
            namespaces.Add(string.Empty, Namespace);
            var texto = new StringBuilder();
            using (var escritor = XmlWriter.Create(texto, new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = Encoding.UTF8 }))
            {
                // A new XmlSerializer is built for typeof(T), the static type, on each call.
                new XmlSerializer(typeof(T)).Serialize(escritor, objeto, namespaces);
            }

            // This is read only after the using block, whose disposal flushes the writer into
            // texto.
            return texto.ToString();
        }

        public static T XmlStringParaClasse<T>(string xml)
        {
            return xml.ConvertStringXMLToObject<T>();
        }
    }
}
