/*
 * Checks BP-e XML against XSD schemas through the injected schema validator and returns its error
 * text in a StringBuilder, which callers treat as valid when it is empty. Each public method
 * resolves a schema file from a folder, a version and a file-name template, then validates the
 * document's OuterXml. For outgoing documents whose versaoSchema is in a fixed list, the raw error
 * text is condensed into one Portuguese message. The first non-blank line is matched against
 * Portuguese and English wordings of an invalid-child-element error. Failing that, the value
 * quoted in the error is pulled out.
 */
namespace BrineNia.Bpe.Sefaz
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using GaldeZa.Dominio.Bpe.Mapper;
    using GaldeZa.Dominio.Bpe.Sefaz;
    using GaldeZa.Tipos;

    public class ValidadorDeXmlDaBpe : IValidadorDeXmlDaBpe
    {
        /// <summary>
        /// Resolves schema files and runs the validation; every public method delegates to it.
        /// </summary>
        private readonly IValidadorDeSchemaDaBpe _validadorDeSchema;

        public ValidadorDeXmlDaBpe(IValidadorDeSchemaDaBpe validadorDeSchema)
        {
            this._validadorDeSchema = validadorDeSchema;
        }

        public StringBuilder ValidaArquivoDeEnvio(NotaFiscalBilhete notaFiscalDeTeleComunicacoes, XmlDocument xml)
        {
            // The template carries a {0} placeholder that ObterArquivoDoEsquema fills; the folder
            // and version come from the note.
            var arquivoDoEsquema = this._validadorDeSchema.ObterArquivoDoEsquema(notaFiscalDeTeleComunicacoes.versaoSchema, notaFiscalDeTeleComunicacoes.versao, "bpeTM_v{0}.xsd");
            var resultadoValidacao = this._validadorDeSchema.Validar(arquivoDoEsquema, xml.OuterXml);
            // Only schema versions listed here get the condensed message; any other version gets
            // the validator's text unchanged.
            var versoesDiferenteNT2016002 = new List<string>() { "NT2025V00113", };

            return versoesDiferenteNT2016002.Contains(notaFiscalDeTeleComunicacoes.versaoSchema) ? ObterListaDeErroTraduzida(resultadoValidacao) : resultadoValidacao;
        }

        private static StringBuilder ObterListaDeErroTraduzida(StringBuilder resultadoValidacao)
        {
            var listaDeMensagensTraduzidas = new StringBuilder();
            // The count comes from the Lines extension; blank lines among them are skipped below.
            var numerosDeErros = resultadoValidacao.Lines().Length;

            for (var i = 0; i < numerosDeErros; i++)
            {
                var erroSemTraducao = resultadoValidacao.Line(i);

                if (string.IsNullOrWhiteSpace(erroSemTraducao))
                {
                    continue;
                }

                var mensagemTraduzida = TraduzirMensagemDeErroDoXML(erroSemTraducao);

                listaDeMensagensTraduzidas.Append(mensagemTraduzida);

                if (string.IsNullOrWhiteSpace(mensagemTraduzida))
                {
                    // No child-element wording matched, so the line goes through the value
                    // extractor instead; the suffix is empty only when i is the second-to-last
                    // index.
                    var sufixoMensagem = (numerosDeErros - 1) == (1 + i) ? string.Empty : ", ";
                    listaDeMensagensTraduzidas.Append(TraduzirErro(resultadoValidacao.Line(i)) + (sufixoMensagem));
                }

                // The loop ends at the first non-blank line that yields any text, so at most one
                // error is reported even when the validator lists several.
                if (!string.IsNullOrEmpty(listaDeMensagensTraduzidas.ToString()))
                {
                    return listaDeMensagensTraduzidas;
                }
            }

            return listaDeMensagensTraduzidas;
        }

        /// <summary>
        /// Rewrites an error that quotes a value: text containing value 'ABC' becomes "Erro de
        /// validação: valor [ABC] inválido.". Blank input, text with no quoted value, or any
        /// exception during matching returns the error as given.
        /// </summary>
        private static string TraduzirErro(string erro)
        {
            if (string.IsNullOrWhiteSpace(erro))
            {
                return erro;
            }

            try
            {
                var valorComProblema = ObterValorComErro(erro);

                return string.IsNullOrWhiteSpace(valorComProblema) ? erro : $"Erro de validação: valor [{valorComProblema}] inválido.";
            }
            catch
            {
                return erro;
            }
        }

        /// <summary>
        /// Both patterns run over the same text, and Portuguese matches are tried first; only the
        /// third capture, the expected-element list, reaches the output. Example: "The element
        /// 'ide' has invalid child element 'x'. List of possible elements expected: 'cUF'." yields
        /// "Erro no XML: \n" followed by "Valor incorreto em 'cUF'.\n". No match returns an empty
        /// string, which makes the caller fall back to the value extractor.
        /// </summary>
        private static string TraduzirMensagemDeErroDoXML(string erro)
        {
            string patternDeErroPortugues = "O elemento '(.*?)'.*?apresenta elemento filho '(.*?)'.*?Lista de possíveis elementos esperados: '(.*?)'";
            string patternDeErroInglenesPT = "The element '(.*?)'.*?has invalid child element '(.*?)'.*?List of possible elements expected: '(.*?)'";
            var matchesPrt = Regex.Matches(erro, patternDeErroPortugues);
            var matchesInglenesPT = Regex.Matches(erro, patternDeErroInglenesPT);
            var listaMensagensTraduzidas = matchesPrt.Cast<Match>().Concat(matchesInglenesPT.Cast<Match>()).ToList();
            var erroTraduzido = "Erro no XML: \n";

            foreach (Match match in listaMensagensTraduzidas)
            {
                if (match.Groups.Count != 4)
                {
                    continue;
                }

                var elementPai = match.Groups[1].Value;
                var elementFilho = match.Groups[2].Value;
                var listaPossiveisElementos = match.Groups[3].Value;

                erroTraduzido += "Valor incorreto em '" + listaPossiveisElementos + "'.\n";

                return erroTraduzido;
            }

            return string.Empty;
        }

        /// <summary>
        /// Takes the text between the first occurrence of value ' and the next quote; returns an
        /// empty string when there is none.
        /// </summary>
        private static string ObterValorComErro(string erro)
        {
            var regexInspectionErroSefaz = new Regex("value '(.*?)'");
            var match = regexInspectionErroSefaz.Match(erro);
            return !match.Success ? string.Empty : match.Groups[1].Value;
        }

        /// <summary>
        /// Same flow as ValidaArquivoDeEnvio, but with the procNFe template and no message
        /// condensing.
        /// </summary>
        public StringBuilder ValidaArquivoProcNFe(NotaFiscalBilhete notaFiscalDeTeleComunicacoes, XmlDocument xml)
        {
            var arquivoDoEsquema = this._validadorDeSchema.ObterArquivoDoEsquema(notaFiscalDeTeleComunicacoes.versaoSchema, notaFiscalDeTeleComunicacoes.versao, "procNFe_v{0}.xsd");
            return this._validadorDeSchema.Validar(arquivoDoEsquema, xml.OuterXml);
        }

        /// <summary>
        /// The caller supplies the folder, version and file name directly, and the validator's text
        /// is returned as is.
        /// </summary>
        public StringBuilder ValidarEvento(XmlDocument xml, string pasta, string versao, string xsd)
        {
            var arquivoDoEsquema = this._validadorDeSchema.ObterArquivoDoEsquema(pasta, versao, xsd);
            var resultadoValidacao = this._validadorDeSchema.Validar(arquivoDoEsquema, xml.OuterXml);

            return resultadoValidacao;
        }
    }

}
