/*
 * Checks that GeradorDeChaveDeAcesso lays out the 43 digits of an access key and appends its
 * modulo-11 check digit, for both a CNPJ issuer and a CPF issuer.
 */
using System;
using GaldeZa.Bpe.Sefaz;
using Xunit;

namespace GaldeZa.Tests
{
    public class GeradorDeChaveDeAcessoTests
    {
        /// <summary>
        /// In the CPF case the document is padded with zeros to fourteen digits; series 2 becomes
        /// 002, number 45 becomes 000000045 and code 7 becomes 00000007.
        /// </summary>
        [Theory]
        [InlineData("12.345.678/0001-95", 43, 1, 123, 12345678L, "4326121234567800019563001000000123112345678", 9)]
        [InlineData("123.456.789-09", 35, 2, 45, 7L, "3526120001234567890963002000000045100000007", 7)]
        public void GerarChave_MontaOs43DigitosEODigitoDoModulo11(string documento, short uf, short serie, long numero, long codigo, string semDigito, short digito)
        {
            var gerador = new GeradorDeChaveDeAcesso { CodigoDaUF = uf, DataEmissao = new DateTime(2026, 12, 1), CNPJ_CPF = documento, Mod = 63, serie = serie, nMDFe = numero, tpEmis = 1, cMDFe = codigo };

            gerador.GerarChave();

            Assert.Equal(digito, gerador.cDV);
            Assert.Equal(semDigito + digito, gerador.ChaveDeAcesso);
            Assert.Equal(44, gerador.ChaveDeAcesso.Length);
        }
    }
}
