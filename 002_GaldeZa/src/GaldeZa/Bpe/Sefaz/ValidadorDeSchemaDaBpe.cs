/*
 * Locates XSD files beside the running assembly and validates XML text against one of them. It
 * collects schema violations as text instead of throwing. ObterArquivoDoEsquema builds the path
 * that Validar then loads.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using GaldeZa.Dominio.Bpe.Sefaz;

namespace GaldeZa.Bpe.Sefaz
{
    public class ValidadorDeSchemaDaBpe : IValidadorDeSchemaDaBpe
    {
        public string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI whose Path is percent-escaped, so it is unescaped before
                // the file name is stripped, turning %20 back into a space.
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public string ObterArquivoDoEsquema(string versaoSchema, string versao, string arquivoDoEsquema)
        {
            var diretorioBase = Path.Combine(AssemblyDirectory, versaoSchema);
            // Only the folder is checked; a missing schema file surfaces later, when Validar loads
            // it.
            if (!Directory.Exists(diretorioBase))
            {
                throw new Exception("Diretório de Schemas não encontrado: \n" + diretorioBase);
            }

            // arquivoDoEsquema is a format string whose {0} receives versao; for example,
            // "bpe_v{0}.xsd" with "1.00" gives "bpe_v1.00.xsd".
            return Path.Combine(diretorioBase, string.Format(arquivoDoEsquema, versao));
        }

        public StringBuilder Validar(string arquivoSchema, string stringXml)
        {
            var dadosDaValidacao = new StringBuilder();
            var schemas = new XmlSchemaSet();
            // Lets includes and imports inside the schema resolve relative to the schema file.
            schemas.XmlResolver = new XmlUrlResolver();
            schemas.Add(null, arquivoSchema);
            var settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema,
                Schemas = schemas
            };

            // Each schema violation is appended and reading continues, so all of them are
            // reported.
            settings.ValidationEventHandler +=
                delegate(object sender, ValidationEventArgs args)
                {
                    dadosDaValidacao.AppendFormat("Line: {0}, Position: {1} \"{2}\"\n", args.Exception.LineNumber,
                        args.Exception.LinePosition, args.Exception.Message);
                };

            using (var reader = XmlReader.Create(new StringReader(stringXml), settings))
            {
                // Reading to the end validates every node. A well-formedness error stops the read
                // and its position is appended. An empty result means the XML passed.
                try
                {
                    while (reader.Read()) ;
                }
                catch (XmlException e)
                {
                    dadosDaValidacao.AppendFormat("Line: {0}, Position: {1} \"{2}\"\n", e.LineNumber,
                        e.LinePosition, e.Message);
                }
            }

            return dadosDaValidacao;
        }
    }
}
