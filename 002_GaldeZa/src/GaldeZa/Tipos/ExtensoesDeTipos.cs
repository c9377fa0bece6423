namespace GaldeZa.Tipos
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Serialization;

    public static class ExtensoesDeTipos
    {
        /// <summary>
        /// Null and DBNull give default(T); numbers and text convert with the invariant culture.
        /// </summary>
        public static T To<T>(this object valor)
        {
            if (valor == null || valor is DBNull)
                return default(T);

            if (valor is T convertido)
                return convertido;

            var tipo = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(valor, tipo, CultureInfo.InvariantCulture);
        }

        public static string GetEmptyIfNull(this string valor)
        {
            return valor ?? string.Empty;
        }

        /// <summary>
        /// Keeps letters and digits only, so "12.345.678/0001-90" gives "12345678000190".
        /// </summary>
        public static string RemoverFormatacao(this string valor)
        {
            return valor == null ? null : new string(valor.Where(char.IsLetterOrDigit).ToArray());
        }

        public static string NoSimbols(this string valor)
        {
            return valor.RemoverFormatacao();
        }

        public static string MaxLength(this string valor, int tamanho)
        {
            return valor == null || valor.Length <= tamanho ? valor : valor.Substring(0, tamanho);
        }

        /// <summary>
        /// A blank value gives null, so the serializer leaves the element out.
        /// </summary>
        public static string MaxLengthOrNull(this string valor, int tamanho)
        {
            return string.IsNullOrWhiteSpace(valor) ? null : valor.MaxLength(tamanho);
        }

        /// <summary>
        /// Line breaks are not allowed in the layout's texts; each one becomes ";".
        /// </summary>
        public static string FormatarQuebraDeLinha(this string valor)
        {
            return valor == null ? null : Regex.Replace(valor, @"\r\n|\r|\n", ";");
        }

        public static XmlDocument ComoDocument(this string xml)
        {
            var documento = new XmlDocument();
            documento.LoadXml(xml);
            return documento;
        }

        public static T ConvertStringXMLToObject<T>(this string xml)
        {
            using (var leitor = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }

        /// <summary>
        /// At least casas decimals and at most maxCasas, in the given culture; the invariant one
        /// (with '.') when none is given. For example 1.5 with (2, 4) gives "1.50".
        /// </summary>
        public static string ParseToString(this decimal valor, int casas, int? maxCasas = null, string cultura = null)
        {
            var formato = "0." + new string('0', casas) + new string('#', Math.Max(0, (maxCasas ?? casas) - casas));
            var culturaDoTexto = cultura == null ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(cultura);
            return valor.ToString(formato, culturaDoTexto);
        }

        public static string ParseToUtcDateFomart(this DateTime data)
        {
            return data.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        public static string ParseToFormatAAAA_MM_DD(this DateTime data)
        {
            return data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the given format first, then any XML date and time; blank or unreadable text gives
        /// null.
        /// </summary>
        public static DateTime? ParseToDateTimeNullableXml(this string valor, string formato)
        {
            if (string.IsNullOrWhiteSpace(valor))
                return null;

            if (DateTime.TryParseExact(valor, formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data))
                return data;

            return DateTime.TryParse(valor, CultureInfo.InvariantCulture, DateTimeStyles.None, out data) ? data : (DateTime?)null;
        }

        /// <summary>
        /// Finds the enum item whose XmlEnum name (or own name) is the value's text; for example
        /// 43 gives TCodUfIBGE.Item43. An unknown value throws naming the field.
        /// </summary>
        public static T ParseEnumItem<T>(this object valor, string campo) where T : struct
        {
            var texto = Convert.ToString(valor, CultureInfo.InvariantCulture);
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                if (((Enum)(object)item).ParseEnumToString() == texto)
                    return item;
            }

            throw new ArgumentException($"Valor [{texto}] inválido para o campo {campo}.");
        }

        public static string ParseEnumToString(this Enum valor)
        {
            var campo = valor.GetType().GetField(valor.ToString());
            var xmlEnum = (XmlEnumAttribute)Attribute.GetCustomAttribute(campo, typeof(XmlEnumAttribute));
            return xmlEnum?.Name ?? valor.ToString();
        }

        public static T ParseEnumTo<T>(this Enum valor)
        {
            return valor.ParseEnumToString().To<T>();
        }

        public static string[] Lines(this StringBuilder texto)
        {
            return texto.ToString().Split('\n');
        }

        public static string Line(this StringBuilder texto, int indice)
        {
            return texto.Lines()[indice];
        }
    }
}
