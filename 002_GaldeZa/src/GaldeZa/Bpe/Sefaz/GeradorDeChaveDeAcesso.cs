/*
 * Builds a BP-e access key from values set on the properties. GerarChave formats each field to a
 * fixed width, concatenates the fields in order and appends a modulus-11 check digit, storing both
 * the digit and the full key. The properties must be assigned before GerarChave is called; cDV and
 * ChaveDeAcesso are written only by that call. When every value fits its width, the body has 43
 * digits and the key has 44.
 */
namespace GaldeZa.Bpe.Sefaz
{
    using System;
    using System.Globalization;

    using GaldeZa.Dominio.Bpe.Sefaz;
    using GaldeZa.Tipos;

    /// <summary>
    /// Classe responsável pelo gerenciamento da chave de acesso da BP-e
    /// </summary>
    public class GeradorDeChaveDeAcesso : IGeradorDeChaveDeAcesso
    {
        /// <summary>
        /// The widths below sum to 43: 2+4+14+2+3+9+1+8.
        /// </summary>
        private const int TAMANHO_DO_UF = 2;

        private const int TAMANHO_DA_DATA_EMISSAO = 4;

        private const string FORMATO_DA_DATA_EMISSAO = "yyMM";

        private const int TAMANHO_DO_CNPJ = 14;

        private const int TAMANHO_DO_MODELO = 2;

        private const int TAMANHO_DA_SERIE = 3;

        private const int TAMANHO_DO_NUMERO_DO_MDFE = 9;

        private const int TAMANHO_DA_FORMA_DE_EMISSAO = 1;

        private const int TAMANHO_DO_COFIGO_NUMERICO = 8;

        public short CodigoDaUF { get; set; }

        public DateTime DataEmissao { get; set; }

        public string CNPJ_CPF { get; set; }

        public short Mod { get; set; }

        public short serie { get; set; }

        public long nMDFe { get; set; }

        public short tpEmis { get; set; }

        public long cMDFe { get; set; }

        public short cDV { get; private set; }

        public string ChaveDeAcesso { get; private set; }

        /// <summary>
        /// Gerar chave
        /// </summary>
        public void GerarChave()
        {
            // A format made of zeros pads on the left without truncating: UF 5 gives "05", but 123
            // would still give "123" and lengthen the key.
            var uf = this.CodigoDaUF.ToString(new string('0', GeradorDeChaveDeAcesso.TAMANHO_DO_UF) /* Fill de 0s ate o tamanho do UF */);
            // yyMM already yields four digits, so the padding never changes it.
            var anoMes = this.DataEmissao.ToString(GeradorDeChaveDeAcesso.FORMATO_DA_DATA_EMISSAO).PadLeft(GeradorDeChaveDeAcesso.TAMANHO_DA_DATA_EMISSAO, '0');
            // After GetEmptyIfNull and RemoverFormatacao, the value is left-padded to 14, so an
            // 11-character value gets three leading zeros.
            var cnpj = this.CNPJ_CPF.GetEmptyIfNull().RemoverFormatacao().PadLeft(GeradorDeChaveDeAcesso.TAMANHO_DO_CNPJ, '0');
            var modelo = this.Mod.ToString(new string('0', GeradorDeChaveDeAcesso.TAMANHO_DO_MODELO));
            var serie = this.serie.ToString(new string('0', GeradorDeChaveDeAcesso.TAMANHO_DA_SERIE));
            var numeroDaNota = this.nMDFe.ToString(new string('0', GeradorDeChaveDeAcesso.TAMANHO_DO_NUMERO_DO_MDFE));
            var formaEmissao = this.tpEmis.ToString(new string('0', GeradorDeChaveDeAcesso.TAMANHO_DA_FORMA_DE_EMISSAO));
            // Only this field is passed through MaxLength, with the eight-character width.
            var codigoDeNumerico = cMDFe.ToString(new string('0', GeradorDeChaveDeAcesso.TAMANHO_DO_COFIGO_NUMERICO)).MaxLength(GeradorDeChaveDeAcesso.TAMANHO_DO_COFIGO_NUMERICO);

            var chaveSemDigitoVerificador = uf + anoMes + cnpj + modelo + serie + numeroDaNota + formaEmissao + codigoDeNumerico;

            // The digit is computed over the 43-character body and appended as its decimal text.
            this.cDV = GerarDigitoVerificadorNFe(chaveSemDigitoVerificador);

            this.ChaveDeAcesso = string.Format("{0}{1}", chaveSemDigitoVerificador, this.cDV);
        }

        /// <summary>
        /// Gerar digito verificador nfe.
        /// </summary>
        /// <param name="chave">
        /// Chave de acesso sem o DV.
        /// </param>
        /// <returns>
        /// Retorna DV da nota
        /// </returns>
        private static short GerarDigitoVerificadorNFe(string chave)
        {
            var soma = 0;
            int restoModulo;
            var peso = 2;
            int digitoVerificador;

            for (var i = chave.Length - 1; i != -1; i--)
            {
                // A non-digit character makes Convert.ToInt32 throw a FormatException.
                var numero = Convert.ToInt32(chave[i].ToString(CultureInfo.InvariantCulture));
                soma += (numero * peso);

                // After weight 9, the next digit to the left restarts at weight 2.
                if (peso < 9)
                {
                    peso++;
                }
                else
                {
                    peso = 2;
                }
            }

            restoModulo = soma % 11;

            // Remainders 0 and 1 would give 11 or 10, which are not single digits, so both map to
            // 0.
            if (restoModulo == 0 || restoModulo == 1)
            {
                digitoVerificador = 0;
            }
            else
            {
                digitoVerificador = 11 - restoModulo;
            }

            return (short)digitoVerificador;
        }
    }
}
