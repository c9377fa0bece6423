/*
 * Extension helpers used when building and presenting BP-e data. Nullable decimals are rendered
 * through ParseToString with fixed digit arguments, access keys and date strings are reformatted
 * for display, and strings are null-coalesced or gzip-compressed into Base64. The decimal helpers
 * differ only in the arguments passed and in what a missing value gives: "0" for most, and null
 * for those ending in Opc or Op. GZip64 produces the payload that the authorization request sends.
 */
namespace GaldeZa.Bpe.Sefaz
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    using GaldeZa.Tipos;

    public static class ExtensoesDaBpe
    {
        /// <summary>
        /// Names containing a04 or ending in v, plus 1204temperatura, pass two counts and the en-US
        /// culture name; the rest pass a single count. ParseToString decides the exact text.
        /// </summary>
        public static string ParseTo_TDec_0204v(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(1, 4, "en-US");
        }

        public static string ParseTo_TDec_0302a04(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(2, 4, "en-US");
        }

        public static string ParseTo_TDec_0302a04Opc(this decimal? value)
        {
            // Returns null rather than "0" for a missing value; GetValueOrDefault equals Value
            // here because HasValue was already checked.
            return !value.HasValue ? null : value.GetValueOrDefault().ParseToString(2, 4, "en-US");
        }

        public static string ParseTo_TDec_0302Max100(this decimal? value)
        {
            // Makes the same single-count call as ParseTo_TDec_1302, so both give the same text
            // for the same value.
            return !value.HasValue ? "0" : value.Value.ParseToString(2);
        }

        public static string ParseTo_TDec_0302a04Max100(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(2, 4, "en-US");
        }
        
        public static string ParseTo_TDec_0302a04Max100Op(this decimal? value)
        {
            return !value.HasValue ? null : value.GetValueOrDefault().ParseToString(2, 4, "en-US");
        }
        
        public static string ParseTo_TDec_0803v(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(1, 3, "en-US");
        }

        public static string ParseTo_TDec_1104(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(4);
        }

        public static string ParseTo_TDec_1104v(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(1, 4, "en-US");
        }

        public static string ParseTo_TDec_1104Opc(this decimal? value)
        {
            return !value.HasValue ? null : value.GetValueOrDefault().ParseToString(4);
        }

        public static string ParseTo_TDec_1110v(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(1, 10, "en-US");
        }

        public static string ParseTo_TDec_1203(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(3);
        }

        public static string ParseTo_TDec_1204(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(4);
        }

        public static string ParseTo_TDec_1204v(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(1, 4, "en-US");
        }

        public static string ParseTo_TDec_1204Opc(this decimal? value)
        {
            return !value.HasValue ? null : value.GetValueOrDefault().ParseToString(4);
        }

        public static string ParseTo_TDec_1204temperatura(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(1, 4, "en-US");
        }

        public static string ParseTo_TDec_1302(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(2);
        }

        public static string ParseTo_TDec_1302Opc(this decimal? value)
        {
            return !value.HasValue ? null : value.GetValueOrDefault().ParseToString(2);
        }   

        public static string ParseTo_TDec_1206(this decimal? value)
        {
            return !value.HasValue ? "0" : value.Value.ParseToString(6);
        }

        /// <summary>
        /// Splits the trimmed key into blocks of up to four characters joined by spaces:
        /// "123456789" becomes "1234 5678 9", and a 44-digit key gives eleven blocks. Blank input
        /// returns an empty string.
        /// </summary>
        public static string ToDceKeyFormat(this string chave)
        {
            if (string.IsNullOrWhiteSpace(chave)) 
                return string.Empty;

            chave = chave.Trim();

            return string.Join(" ", Regex.Matches(chave, @".{1,4}").Cast<Match>().Select(m => m.Value));
        }

        /// <summary>
        /// Tries a parse under the current culture first, then the compact yyyyMMddHHmmss form, and
        /// renders either as dd/MM/yyyy HH:mm:ss. Text that neither accepts comes back unchanged,
        /// and blank input gives an empty string.
        /// </summary>
        public static string ToDateTimeFormat(this string dataHora)
        {
            if (string.IsNullOrWhiteSpace(dataHora)) return string.Empty;

            var result = DateTime.Now;

            if (DateTime.TryParse(dataHora, out result))
                return result.ToString("dd/MM/yyyy HH:mm:ss");

            if (DateTime.TryParseExact(dataHora, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result.ToString("dd/MM/yyyy HH:mm:ss");

            return dataHora;
        }


        public static string OrEmpty(this string value)
        {
            return value == null ? string.Empty : value;
        }

        /// <summary>
        /// Encodes the text as UTF-8, gzips it into a memory stream and returns the compressed
        /// bytes as Base64; null text fails in GetBytes.
        /// </summary>
        public static string GZip64(this string text)
        {

            byte[] xmlAsByte = Encoding.UTF8.GetBytes(text);
            MemoryStream originalStream = new MemoryStream();

            //Aply GZip
            using (GZipStream GZipOutputStream = new GZipStream(originalStream, CompressionMode.Compress, true))
            {
                // The gzip stream must be disposed before reading, because disposal writes the
                // final block and the trailer; leaveOpen true keeps the memory stream usable
                // afterwards.
                GZipOutputStream.Write(xmlAsByte, 0, xmlAsByte.Length);
            }

            // Move the stream position to the beginning
            originalStream.Position = 0;

            // Read the contents of the memory stream into the byte array
            var gZipContents = new byte[originalStream.Length];
            // The buffer matches the stream length, so this one read from a memory stream copies
            // the whole compressed payload.
            originalStream.Read(gZipContents, 0, gZipContents.Length);

            // final result base64

            return Convert.ToBase64String(gZipContents);
        }

    }

}
