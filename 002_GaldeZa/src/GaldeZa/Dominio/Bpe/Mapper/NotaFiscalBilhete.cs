/*
 * Plain data classes holding a ticket's values before conversion. They cover the header, the
 * issuer with fiscal ids and address, authorised downloaders, the technical contact and the lines,
 * each line with ICMS, CBS, state IBS and municipal IBS. Unlike the layout classes, values keep
 * native types such as dates, shorts, ints and decimals. Collections and nested objects start
 * non-null, except a line's Icms. RemoverSimbolos is the only behaviour in NotaFiscalBilhete, and
 * it rewrites identifier fields in place.
 */
namespace GaldeZa.Dominio.Bpe.Mapper
{
    using System;
    using System.Collections.Generic;
    using GaldeZa.Tipos;

    /// <summary>
    /// The ticket's data as the converter reads it.
    /// </summary>
    public class NotaFiscalBilhete
    {
        public string versao { get; set; }
        public string versaoSchema { get; set; }
        public short Ambiente { get; set; }
        public short Uf { get; set; }
        public string ChaveDeAcesso { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeCompetencia { get; set; }
        public int Serie { get; set; }
        public int Numero { get; set; }
        public string cNF { get; set; }
        public string cDV { get; set; }
        public int ModalidadeDeTransporte { get; set; }
        public int tpEmis { get; set; }
        public string VersaoAplicativo { get; set; }
        public bool contingencia_informar { get; set; }
        public DateTime dhCont { get; set; }
        public string xJust { get; set; }
        public bool compra_governamental_informar { get; set; }
        public int TpEntidadeGov { get; set; }
        /// <summary>
        /// Nullable, so null means no reduction percentage was supplied, which is distinct from 0.
        /// </summary>
        public decimal? PercentualRedGov { get; set; }
        /// <summary>
        /// Emitente, with its IdFiscal and Endereco, is created along with the object, so
        /// RemoverSimbolos can reach them unless a caller sets one of them to null.
        /// </summary>
        public Emitente Emitente { get; set; } = new Emitente();
        public int RegimeDeTributacao { get; set; }
        public string AutorizacaoRegular { get; set; }
        public string UfIniciaoViagem { get; set; }
        public string UfFimViagem { get; set; }
        public string PlacaColetivo { get; set; }
        public string PrefixoL { get; set; }
        public string IdentificadorContador { get; set; }
        public bool ConsiderarReformaTributaria { get; set; }
        public bool autorizacao_xml_informar { get; set; }
        /// <summary>
        /// Lists start empty, never null, so callers can Add to them straight away.
        /// </summary>
        public List<NotaFiscalAutorizacao> NotaFiscalAutorizacao { get; set; } = new List<NotaFiscalAutorizacao>();
        public string InformacoesFisco { get; set; }
        public string InformacoesComplementares { get; set; }
        public NotaFiscalResponsavelTecnico NotaFiscalResponsavelTecnico { get; set; } = new NotaFiscalResponsavelTecnico();
        /// <summary>
        /// Each entry is one line of the ticket, with its trip data and its taxes.
        /// </summary>
        public List<NotaFiscalLinha> Linhas { get; set; } = new List<NotaFiscalLinha>();

        /// <summary>
        /// Strips punctuation from the key and from the documents, postal code and phones, so
        /// "12.345.678/0001-90" is sent as "12345678000190".
        /// </summary>
        public void RemoverSimbolos()
        {
            // Each listed field is replaced in place, and exactly these ten are cleaned.
            // Endereco.Ibge, the NotaFiscalAutorizacao entries and all line fields keep whatever
            // text they hold. What happens to a null field is decided by the NoSimbols extension,
            // not here.
            ChaveDeAcesso = ChaveDeAcesso.NoSimbols();
            Emitente.IdFiscal.Cnpj = Emitente.IdFiscal.Cnpj.NoSimbols();
            Emitente.IdFiscal.IE = Emitente.IdFiscal.IE.NoSimbols();
            Emitente.IdFiscal.IEUFDest = Emitente.IdFiscal.IEUFDest.NoSimbols();
            Emitente.IdFiscal.IM = Emitente.IdFiscal.IM.NoSimbols();
            Emitente.IdFiscal.Cnae = Emitente.IdFiscal.Cnae.NoSimbols();
            Emitente.Endereco.Cep = Emitente.Endereco.Cep.NoSimbols();
            Emitente.Telefone = Emitente.Telefone.NoSimbols();
            NotaFiscalResponsavelTecnico.CNPJ = NotaFiscalResponsavelTecnico.CNPJ.NoSimbols();
            NotaFiscalResponsavelTecnico.Fone = NotaFiscalResponsavelTecnico.Fone.NoSimbols();
        }
    }

    public class NotaFiscalLinha
    {
        public string Cfop { get; set; }
        public string MunicipioInicioViagem { get; set; }
        public string MunicipioFimViagem { get; set; }
        public string ContadorInicial { get; set; }
        public string ContadorFinal { get; set; }
        public int QtdPassagens { get; set; }
        /// <summary>
        /// Nullable, so a line can carry no total at all rather than zero.
        /// </summary>
        public decimal? ValorTotal { get; set; }
        public string NumeroViagem { get; set; }
        public string NomeComponente { get; set; }
        public bool SimplesNacional { get; set; }
        public string CstCode { get; set; }
        public string CstSuffix { get; set; }
        public bool CSTReformaComImunidade { get; set; }
        /// <summary>
        /// Icms starts null, unlike CBS, IBSUF and IBSMUN, which start as empty objects with every
        /// amount at 0.
        /// </summary>
        public NotaFiscalImposto Icms { get; set; }
        public NotaFiscalImposto CBS { get; set; } = new NotaFiscalImposto();
        public NotaFiscalImposto IBSUF { get; set; } = new NotaFiscalImposto();
        public NotaFiscalImposto IBSMUN { get; set; } = new NotaFiscalImposto();
    }

    /// <summary>
    /// One tax of a line: ICMS, CBS or the state and municipal IBS.
    /// </summary>
    public class NotaFiscalImposto
    {
        /// <summary>
        /// All amounts are non-nullable decimals that default to 0.
        /// </summary>
        public decimal BaseCalculo { get; set; }
        public decimal ValorBaseOutras { get; set; }
        public decimal Aliquota { get; set; }
        public decimal ValorImposto { get; set; }
        public decimal ValorDesoneracao { get; set; }
        public decimal ValorDiferimento { get; set; }
        public decimal U_Reducao1 { get; set; }
        public decimal U_Reducao2 { get; set; }
        public decimal U_ReduICMS { get; set; }
        public decimal PercentualAliquotaEfetiva { get; set; }
        public string CodigoBeneficio { get; set; }
        public string CclassTrib { get; set; }

        /// <summary>
        /// True only for a strictly positive amount: 0.00 and -5 both give false, so a zero-valued
        /// tax reads as absent.
        /// </summary>
        public bool TemImposto => ValorImposto > 0;
    }

    public class Emitente
    {
        public string RazaoSocial { get; set; }
        public string NomeFantasia { get; set; }
        public string Telefone { get; set; }
        public string Email { get; set; }
        public IdFiscal IdFiscal { get; set; } = new IdFiscal();
        public Endereco Endereco { get; set; } = new Endereco();
    }

    public class IdFiscal
    {
        public string Cnpj { get; set; }
        public string IE { get; set; }
        public string IEUFDest { get; set; }
        public string IM { get; set; }
        public string Cnae { get; set; }
    }

    public class Endereco
    {
        public string Rua { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Ibge { get; set; }
        public string Cidade { get; set; }
        public string Cep { get; set; }
        public string Uf { get; set; }
    }

    public class NotaFiscalAutorizacao
    {
        /// <summary>
        /// Both CNPJ and CPF fields exist; nothing in this class requires exactly one of them to be
        /// set.
        /// </summary>
        public string CNPJ { get; set; }
        public string CPF { get; set; }
    }

    public class NotaFiscalResponsavelTecnico
    {
        public string CNPJ { get; set; }
        public string Contato { get; set; }
        public string Email { get; set; }
        public string Fone { get; set; }
    }
}
