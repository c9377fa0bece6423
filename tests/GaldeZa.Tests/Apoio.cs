/*
 * Supplies the shared fixtures: a kernel wired to a connected SAP company, a fully filled ticket
 * request built fresh on every call, XPath and signature checks on the produced XML, and a
 * disposable that points the library's SEFAZ URL at a local server. The kernel is created once, on
 * first use of Apoio. The URL setting is process-wide, which is why the assembly turns off test
 * parallelization.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using GaldeZa.Bpe.Sefaz;
using GaldeZa.Bpe.UI;
using GaldeZa.Dominio.Contexto;
using GaldeZa.Dominio.Sbo.Empresas;
using GaldeZa.Dominio.Bpe.Mapper;
using GaldeZa.Dominio.Nfe.Bpe;
using Nampula.DI;
using Ninject;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldeZa.Tests
{
    /// <summary>
    /// A complete ticket, the test certificate and the kernel the library is resolved through.
    /// </summary>
    internal static class Apoio
    {
        public const string Bpe = "http://www.portalfiscal.inf.br/bpe";
        public const string Dsig = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>
        /// Set by the static initializer, so the first touch of Apoio opens the SAP connection
        /// before any test resolves anything from the kernel.
        /// </summary>
        public static readonly IKernel Kernel = NovoKernel();

        /// <summary>
        /// AppBpeModule.Instance with the connection to the SAP stand-in's company bound as the
        /// add-on binds it when it starts.
        /// </summary>
        private static IKernel NovoKernel()
        {
            Connection.Instance.ConnectionParameter = Nampula.UI.Application.GetInstance().GetParam();
            Connection.Instance.Connect();
            var kernel = AppBpeModule.Instance;
            // Singleton scope runs each factory once, on first resolution, so all consumers share
            // one company wrapper and one company record.
            kernel.Bind<ISboCompanyFromTelas>().ToMethod(c => new Program.SboCompanyFromTelas(ApplicationSAP.GetInstance().CompanySbo)).InSingletonScope();
            kernel.Bind<IEmpresaDoSapConectada>().ToMethod(c => new EmpresaDoSapConectada(false, false) { CompanyDb = "SBODEMOBR" }).InSingletonScope();
            return kernel;
        }

        public static X509Certificate2 Certificado()
        {
            // Read from the test output directory, so the .pfx must be copied beside the test
            // assembly.
            return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certificado-de-teste.pfx"), "1234", X509KeyStorageFlags.Exportable);
        }

        public static RequisicaoBpeEnvio NovaRequisicao()
        {
            // GerarChave must run before ChaveDeAcesso and cDV are read; the generator gets the
            // same UF, series, number and code as the ticket below.
            var gerador = new GeradorDeChaveDeAcesso { CodigoDaUF = 43, DataEmissao = new DateTime(2026, 12, 10, 8, 0, 0), CNPJ_CPF = "12.345.678/0001-95", Mod = 63, serie = 1, nMDFe = 123, tpEmis = 1, cMDFe = 12345678 };
            gerador.GerarChave();
            var nota = new NotaFiscalBilhete
            {
                versao = "1.00", versaoSchema = "NT2025V00113", Ambiente = 2, Uf = 43, ChaveDeAcesso = gerador.ChaveDeAcesso,
                DataDeEmissao = gerador.DataEmissao, Serie = 1, Numero = 123, cNF = "12345678", cDV = gerador.cDV.ToString(),
                ModalidadeDeTransporte = 1, tpEmis = 1, VersaoAplicativo = "GaldeZa 1.0", RegimeDeTributacao = 3, AutorizacaoRegular = "TAR-1",
                UfIniciaoViagem = "RS", UfFimViagem = "RS", PlacaColetivo = "ABC1D23", PrefixoL = "L100", IdentificadorContador = "EQP9",
                ConsiderarReformaTributaria = true, autorizacao_xml_informar = true, InformacoesComplementares = "Linha 1\nLinha 2",
                Emitente =
                {
                    RazaoSocial = "Viação Teste Ltda", NomeFantasia = "Viação Teste", Telefone = "(51) 3333-4444", Email = "fiscal@viacao.com.br",
                    IdFiscal = { Cnpj = "12.345.678/0001-95", IE = "123/4567890", Cnae = "4921-3/01" },
                    Endereco = { Rua = "Rua A", Numero = "100", Bairro = "Centro", Ibge = "4314902", Cidade = "Porto Alegre", Cep = "90010-000", Uf = "RS" }
                },
                NotaFiscalAutorizacao = { new NotaFiscalAutorizacao { CPF = "123.456.789-09" } },
                NotaFiscalResponsavelTecnico = { CNPJ = "98.765.432/0001-98", Contato = "Suporte", Email = "suporte@galdeza.com.br", Fone = "(51) 99999-0000" },
                Linhas =
                {
                    new NotaFiscalLinha
                    {
                        // Worked figures the converter tests check: ICMS at 12% of 1234.5 is
                        // 148.14, CBS at 0.9% is 11.1105 kept as 11.11, IBS UF at 0.1% is 1.2345
                        // kept as 1.23, and 40 passengers become qComp 00040.
                        Cfop = "5357", MunicipioInicioViagem = "4314902", MunicipioFimViagem = "4304606", ContadorInicial = "1000", ContadorFinal = "1040",
                        QtdPassagens = 40, ValorTotal = 1234.5m, NumeroViagem = "77", CstSuffix = "00",
                        Icms = new NotaFiscalImposto { BaseCalculo = 1234.5m, Aliquota = 12m, ValorImposto = 148.14m },
                        CBS = { CclassTrib = "000001", BaseCalculo = 1234.5m, Aliquota = 0.9m, ValorImposto = 11.11m },
                        IBSUF = { Aliquota = 0.1m, ValorImposto = 1.23m }
                    }
                }
            };

            // Schema validation is on, so a test that spoils a field, such as the CNPJ, expects
            // the request to be rejected before it is sent.
            return new RequisicaoBpeEnvio { versaoSchema = "NT2025V00113", versao = "1.00", cUF = 43, tpAmb = 2, ValidarSchema = true, Certificate2 = Certificado(), NotaFiscalBilhete = nota };
        }

        /// <summary>
        /// Returns the first match's inner text, or null when nothing matches, so a missing element
        /// fails an assertion instead of throwing.
        /// </summary>
        public static string Valor(this XmlDocument xml, string caminho)
        {
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("b", Bpe);
            return xml.SelectSingleNode(caminho, ns)?.InnerText;
        }

        /// <summary>
        /// True only for exactly one XML-DSig Signature that SignedXml verifies with the key in its
        /// KeyInfo; content changed after signing fails the digest check.
        /// </summary>
        public static bool AssinaturaValida(XmlDocument xml)
        {
            var assinaturas = xml.GetElementsByTagName("Signature", Dsig);
            var assinatura = new SignedXml(xml);
            assinatura.LoadXml((XmlElement)assinaturas[0]);
            return assinaturas.Count == 1 && assinatura.CheckSignature();
        }
    }

    /// <summary>
    /// The SEFAZ stand-in, started for one test with the library pointed at it.
    /// </summary>
    internal sealed class SefazLocal : IDisposable
    {
        /// <summary>
        /// Each SefazLocal starts its own server, so the request count a test reads covers that
        /// test only.
        /// </summary>
        public readonly global::Sefaz.ServidorDaSefaz Servidor = new global::Sefaz.ServidorDaSefaz();

        public SefazLocal()
        {
            GaldeZa.Bpe.Sefaz.Properties.Settings.Default.UrlDaSefaz = Servidor.Url;
        }

        public void Dispose()
        {
            // Clears the URL before stopping the server, which also undoes any URL the test set in
            // the meantime.
            GaldeZa.Bpe.Sefaz.Properties.Settings.Default.UrlDaSefaz = string.Empty;
            Servidor.Dispose();
        }
    }
}
