/*
 * Maps a state code, environment type, service name and layout version to the address of a BPe web
 * service. A static dictionary is filled once, on first use of the class, with the addresses of
 * the five states that run their own endpoints and of RS. Each state in the SVRS list then
 * receives a copy of the RS entries. UrlDe looks up the exact key and, for states outside
 * EmissorProprio, falls back to the RS key; it throws UrlDoServicoNaoEncontradoException when
 * neither exists. Each address returned passes through NoEnderecoDaSefaz, which can move it to the
 * scheme, host and port given in the settings.
 */
using System;
using System.Collections.Generic;
using GaldeZa.Dominio.Bpe.Sefaz;
using GaldeZa.Tipos;

namespace GaldeZa.Bpe.Sefaz
{
    /// <summary>
    /// Thrown by UrlDe when no address exists for the requested combination; the message names only
    /// the environment, not the state, service or version.
    /// </summary>
    public class UrlDoServicoNaoEncontradoException : Exception
    {
        /// <summary>
        /// Receives tpAmb converted to int by UrlDe.
        /// </summary>
        public int CodigoDoAmbiente;

        public UrlDoServicoNaoEncontradoException(int codigoDoAmbiente, string message)
            : base(message)
        {
            CodigoDoAmbiente = codigoDoAmbiente;
        }
    }

    /// <summary>
    /// Holds no instance state; every instance reads the same static table, so instances are
    /// interchangeable.
    /// </summary>
    public class UrlDoServicos : IUrlDosServicos
    {
        /// <summary>
        /// Service names form the third segment of every dictionary key, and the dictionary
        /// compares keys ordinally and case-sensitively, so lookups must use these same constants.
        /// </summary>
        private const string RECEPCAO = "RECEPCAO";
        private const string RECEPCAO_EVENTO = "RECEPCAO_EVENTO";
        private const string CONSULTA = "CONSULTA";
        private const string STATUS_SERVICO = "STATUS_SERVICO";
        private const string QRCODE = "QRCODE";
        /// <summary>
        /// BPE_TM and BPE_TA are registered only for RS and, through the copy, for the SVRS states;
        /// the five EmissorProprio states have no entry for them.
        /// </summary>
        private const string BPE_TM = "BPE_TM";
        private const string BPE_TA = "BPE_TA";
        /// <summary>
        /// UrlDe uses this only to deny the RS fallback, so a missing service or version for one of
        /// these states ends in the exception instead of an RS address.
        /// </summary>
        private static readonly List<short> EmissorProprio =
           new List<short>
           {
                (short) Estados.MG,(short) Estados.MS,(short) Estados.MT,(short) Estados.PR,(short) Estados.SP
           };

        /// <summary>
        /// States that receive a copy of the RS addresses. It must stay declared above Urls: static
        /// field initializers run in text order, and CriarUrls, called from the initializer of
        /// Urls, iterates this array, which would still be null if it were declared later.
        /// </summary>
        private static readonly short[] UfsAutorizadasPelaSvrsExcetoRs =
        {
            (short)Estados.AC, (short)Estados.AM, (short)Estados.AP, (short)Estados.DF, (short)Estados.MA, (short)Estados.RO, 
            (short)Estados.RR, (short)Estados.SC, (short)Estados.TO, (short)Estados.BA, (short)Estados.AL, (short)Estados.PB,
            (short)Estados.PE, (short)Estados.PI, (short)Estados.RN, (short)Estados.CE, (short)Estados.GO, (short)Estados.ES,
            (short)Estados.RJ, (short)Estados.SE, (short)Estados.PA
        };

        /// <summary>
        /// Built once by the static initializer and only read afterwards, by UrlDe.
        /// </summary>
        private static readonly Dictionary<string, string> Urls = CriarUrls();

        /// <summary>
        /// Every entry is keyed with version "1.00", so a lookup with any other version string,
        /// such as "1.0", finds nothing.
        /// </summary>
        private static Dictionary<string, string> CriarUrls()
        {
            var urls = new Dictionary<string, string>();
            var versao = "1.00";

            // Writes through the indexer, so a repeated key replaces the earlier address instead
            // of throwing as Dictionary.Add would.
            void Adicionar(short uf, short tpAmb, string servico, string url)
            {
                urls[Chave(uf, tpAmb, servico, versao)] = url;
            }

            // MG, MS, MT, PR and SP each get five services in each of the two environments, ten
            // entries per state.
            Adicionar((short)Estados.MG, (short)TipoDoAmbiente.Producao, RECEPCAO, "https://bpe.fazenda.mg.gov.br/bpe/services/BPeRecepcao");
            Adicionar((short)Estados.MG, (short)TipoDoAmbiente.Producao, RECEPCAO_EVENTO, "https://bpe.fazenda.mg.gov.br/bpe/services/BPeRecepcaoEvento");
            Adicionar((short)Estados.MG, (short)TipoDoAmbiente.Producao, CONSULTA, "https://bpe.fazenda.mg.gov.br/bpe/services/BPeConsulta");
            Adicionar((short)Estados.MG, (short)TipoDoAmbiente.Producao, STATUS_SERVICO, "https://bpe.fazenda.mg.gov.br/bpe/services/BPeStatusServico");
            Adicionar((short)Estados.MG, (short)TipoDoAmbiente.Producao, QRCODE, "https://portalbpe.fazenda.mg.gov.br/portalbpe/sistema/qrcode.xhtml");
            Adicionar((short)Estados.MG, (short)TipoDoAmbiente.Homologacao, RECEPCAO, "https://hbpe.fazenda.mg.gov.br/bpe/services/BPeRecepcao");
            Adicionar((short)Estados.MG, (short)TipoDoAmbiente.Homologacao, RECEPCAO_EVENTO, "https://hbpe.fazenda.mg.gov.br/bpe/services/BPeRecepcaoEvento");
            Adicionar((short)Estados.MG, (short)TipoDoAmbiente.Homologacao, CONSULTA, "https://hbpe.fazenda.mg.gov.br/bpe/services/BPeConsulta");
            Adicionar((short)Estados.MG, (short)TipoDoAmbiente.Homologacao, STATUS_SERVICO, "https://hbpe.fazenda.mg.gov.br/bpe/services/BPeStatusServico");
            Adicionar((short)Estados.MG, (short)TipoDoAmbiente.Homologacao, QRCODE, "https://portalbpe.fazenda.mg.gov.br/portalbpe/sistema/qrcode.xhtml");
            Adicionar((short)Estados.MS, (short)TipoDoAmbiente.Producao, RECEPCAO, "https://bpe.fazenda.ms.gov.br/ws/BPeRecepcao");
            Adicionar((short)Estados.MS, (short)TipoDoAmbiente.Producao, RECEPCAO_EVENTO, "https://bpe.fazenda.ms.gov.br/ws/BPeRecepcaoEvento");
            Adicionar((short)Estados.MS, (short)TipoDoAmbiente.Producao, CONSULTA, "https://bpe.fazenda.ms.gov.br/ws/BPeConsulta");
            Adicionar((short)Estados.MS, (short)TipoDoAmbiente.Producao, STATUS_SERVICO, "https://bpe.fazenda.ms.gov.br/ws/BPeStatusServico");
            Adicionar((short)Estados.MS, (short)TipoDoAmbiente.Producao, QRCODE, "http://www.dfe.ms.gov.br/bpe/qrcode");
            Adicionar((short)Estados.MS, (short)TipoDoAmbiente.Homologacao, RECEPCAO, "https://homologacao.bpe.ms.gov.br/ws/BPeRecepcao");
            Adicionar((short)Estados.MS, (short)TipoDoAmbiente.Homologacao, RECEPCAO_EVENTO, "https://homologacao.bpe.ms.gov.br/ws/BPeRecepcaoEvento");
            Adicionar((short)Estados.MS, (short)TipoDoAmbiente.Homologacao, CONSULTA, "https://homologacao.bpe.ms.gov.br/ws/BPeConsulta");
            Adicionar((short)Estados.MS, (short)TipoDoAmbiente.Homologacao, STATUS_SERVICO, "https://homologacao.bpe.ms.gov.br/ws/BPeStatusServico");
            Adicionar((short)Estados.MS, (short)TipoDoAmbiente.Homologacao, QRCODE, "http://www.dfe.ms.gov.br/bpe/qrcode");
            Adicionar((short)Estados.MT, (short)TipoDoAmbiente.Producao, RECEPCAO, "https://www.sefaz.mt.gov.br/bpe-ws/services/BPeRecepcao");
            Adicionar((short)Estados.MT, (short)TipoDoAmbiente.Producao, RECEPCAO_EVENTO, "https://www.sefaz.mt.gov.br/bpe-ws/services/BPeRecepcaoEvento");
            Adicionar((short)Estados.MT, (short)TipoDoAmbiente.Producao, CONSULTA, "https://www.sefaz.mt.gov.br/bpe-ws/services/BPeConsulta");
            Adicionar((short)Estados.MT, (short)TipoDoAmbiente.Producao, STATUS_SERVICO, "https://www.sefaz.mt.gov.br/bpe-ws/services/BPeStatusServico");
            Adicionar((short)Estados.MT, (short)TipoDoAmbiente.Producao, QRCODE, "https://www.sefaz.mt.gov.br/BPe/qrcode");
            Adicionar((short)Estados.MT, (short)TipoDoAmbiente.Homologacao, RECEPCAO, "https://homologacao.sefaz.mt.gov.br/bpe-ws/services/BPeRecepcao");
            Adicionar((short)Estados.MT, (short)TipoDoAmbiente.Homologacao, RECEPCAO_EVENTO, "https://homologacao.sefaz.mt.gov.br/bpe-ws/services/BPeRecepcaoEvento");
            Adicionar((short)Estados.MT, (short)TipoDoAmbiente.Homologacao, CONSULTA, "https://homologacao.sefaz.mt.gov.br/bpe-ws/services/BPeConsulta");
            Adicionar((short)Estados.MT, (short)TipoDoAmbiente.Homologacao, STATUS_SERVICO, "https://homologacao.sefaz.mt.gov.br/bpe-ws/services/BPeStatusServico");
            Adicionar((short)Estados.MT, (short)TipoDoAmbiente.Homologacao, QRCODE, "https://homologacao.sefaz.mt.gov.br/BPe/qrcode");
            Adicionar((short)Estados.PR, (short)TipoDoAmbiente.Producao, RECEPCAO, "https://bpe.fazenda.pr.gov.br/bpe/BPeRecepcao");
            Adicionar((short)Estados.PR, (short)TipoDoAmbiente.Producao, RECEPCAO_EVENTO, "https://bpe.fazenda.pr.gov.br/bpe/BPeRecepcaoEvento");
            Adicionar((short)Estados.PR, (short)TipoDoAmbiente.Producao, CONSULTA, "https://bpe.fazenda.pr.gov.br/bpe/BPeConsulta");
            Adicionar((short)Estados.PR, (short)TipoDoAmbiente.Producao, STATUS_SERVICO, "https://bpe.fazenda.pr.gov.br/bpe/BPeStatusServico");
            Adicionar((short)Estados.PR, (short)TipoDoAmbiente.Producao, QRCODE, "https://www.fazenda.pr.gov.br/bpe/qrcode");
            Adicionar((short)Estados.PR, (short)TipoDoAmbiente.Homologacao, RECEPCAO, "https://homologacao.bpe.fazenda.pr.gov.br/bpe/BPeRecepcao");
            Adicionar((short)Estados.PR, (short)TipoDoAmbiente.Homologacao, RECEPCAO_EVENTO, "https://homologacao.bpe.fazenda.pr.gov.br/bpe/BPeRecepcaoEvento");
            Adicionar((short)Estados.PR, (short)TipoDoAmbiente.Homologacao, CONSULTA, "https://homologacao.bpe.fazenda.pr.gov.br/bpe/BPeConsulta");
            Adicionar((short)Estados.PR, (short)TipoDoAmbiente.Homologacao, STATUS_SERVICO, "https://homologacao.bpe.fazenda.pr.gov.br/bpe/BPeStatusServico");
            Adicionar((short)Estados.PR, (short)TipoDoAmbiente.Homologacao, QRCODE, "https://www.fazenda.pr.gov.br/bpe/qrcode");
            Adicionar((short)Estados.SP, (short)TipoDoAmbiente.Producao, RECEPCAO, "https://bpe.fazenda.sp.gov.br/BPeWeb/services/BPeRecepcao.asmx");
            Adicionar((short)Estados.SP, (short)TipoDoAmbiente.Producao, RECEPCAO_EVENTO, "https://bpe.fazenda.sp.gov.br/BPeWeb/services/BPeRecepcaoEvento.asmx");
            Adicionar((short)Estados.SP, (short)TipoDoAmbiente.Producao, CONSULTA, "https://bpe.fazenda.sp.gov.br/BPeWeb/services/BPeConsulta.asmx");
            Adicionar((short)Estados.SP, (short)TipoDoAmbiente.Producao, STATUS_SERVICO, "https://bpe.fazenda.sp.gov.br/BPeWeb/services/BPeStatusServico.asmx");
            Adicionar((short)Estados.SP, (short)TipoDoAmbiente.Producao, QRCODE, "https://bpe.fazenda.sp.gov.br/BPe/qrcode");
            Adicionar((short)Estados.SP, (short)TipoDoAmbiente.Homologacao, RECEPCAO, "https://homologacao.bpe.fazenda.sp.gov.br/BPeWeb/services/BPeRecepcao.asmx");
            Adicionar((short)Estados.SP, (short)TipoDoAmbiente.Homologacao, RECEPCAO_EVENTO, "https://homologacao.bpe.fazenda.sp.gov.br/BPeWeb/services/BPeRecepcaoEvento.asmx");
            Adicionar((short)Estados.SP, (short)TipoDoAmbiente.Homologacao, CONSULTA, "https://homologacao.bpe.fazenda.sp.gov.br/BPeWeb/services/BPeConsulta.asmx");
            Adicionar((short)Estados.SP, (short)TipoDoAmbiente.Homologacao, STATUS_SERVICO, "https://homologacao.bpe.fazenda.sp.gov.br/BPeWeb/services/BPeStatusServico.asmx");
            Adicionar((short)Estados.SP, (short)TipoDoAmbiente.Homologacao, QRCODE, "https://homologacao.bpe.fazenda.sp.gov.br/BPe/qrcode");
            // RS gets seven services per environment, including BPE_TM and BPE_TA. These entries
            // must exist before the loop below, which copies them.
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Producao, RECEPCAO, "https://bpe.svrs.rs.gov.br/ws/bpeRecepcao/bpeRecepcao.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Producao, RECEPCAO_EVENTO, "https://bpe.svrs.rs.gov.br/ws/bpeRecepcaoEvento/bpeRecepcaoEvento.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Producao, CONSULTA, "https://bpe.svrs.rs.gov.br/ws/bpeConsulta/bpeConsulta.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Producao, STATUS_SERVICO, "https://bpe.svrs.rs.gov.br/ws/bpeStatusServico/bpeStatusServico.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Producao, QRCODE, "https://dfe-portal.svrs.rs.gov.br/bpe/qrCode");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Producao, BPE_TM, "https://bpe.svrs.rs.gov.br/ws/bpeRecepcaoTM/bpeRecepcaoTM.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Producao, BPE_TA, "https://bpe.svrs.rs.gov.br/WS/BPeRecepcaoTA/BPeRecepcaoTA.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Homologacao, RECEPCAO, "https://bpe-homologacao.svrs.rs.gov.br/ws/bpeRecepcao/bpeRecepcao.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Homologacao, RECEPCAO_EVENTO, "https://bpe-homologacao.svrs.rs.gov.br/ws/bpeRecepcaoEvento/bpeRecepcaoEvento.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Homologacao, CONSULTA, "https://bpe-homologacao.svrs.rs.gov.br/ws/bpeConsulta/bpeConsulta.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Homologacao, STATUS_SERVICO, "https://bpe-homologacao.svrs.rs.gov.br/ws/bpeStatusServico/bpeStatusServico.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Homologacao, QRCODE, "https://dfe-portal.svrs.rs.gov.br/bpe/qrCode");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Homologacao, BPE_TM, "https://bpe-homologacao.svrs.rs.gov.br/ws/bpeRecepcaoTM/bpeRecepcaoTM.asmx");
            Adicionar((short)Estados.RS, (short)TipoDoAmbiente.Homologacao, BPE_TA, "https://bpe-homologacao.svrs.rs.gov.br/WS/BPeRecepcaoTA/BPeRecepcaoTA.asmx");

            // Each of the 21 listed states receives 14 entries copied from RS, giving 294 copies
            // and 358 entries in all.
            foreach (var estado in UfsAutorizadasPelaSvrsExcetoRs)
            {
                RegistrarUrlsDaSvrsIguaisAoRs(urls, estado, versao);
            }

            return urls;
        }

        /// <summary>
        /// UrlDe builds the same string inline, so both formats must change together. For example,
        /// uf 10, tpAmb 2 and CONSULTA give "10_2_CONSULTA_1.00".
        /// </summary>
        private static string Chave(short uf, short tpAmb, string servico, string versao)
        {
            return $"{uf}_{tpAmb}_{servico}_{versao}";
        }

        /// <summary>
        /// Copies, for one state, the RS address of each environment and service pair.
        /// </summary>
        private static void RegistrarUrlsDaSvrsIguaisAoRs(Dictionary<string, string> urls, short uf, string versao)
        {
            var ambientes = new[] { (short)TipoDoAmbiente.Producao, (short)TipoDoAmbiente.Homologacao };
            var servicos = new[] { RECEPCAO, RECEPCAO_EVENTO, CONSULTA, STATUS_SERVICO, QRCODE, BPE_TM, BPE_TA };

            foreach (var tpAmb in ambientes)
            {
                foreach (var servico in servicos)
                {
                    var chaveRs = Chave((short)Estados.RS, tpAmb, servico, versao);
                    // A service that RS lacks is skipped rather than written as null.
                    if (!urls.TryGetValue(chaveRs, out var url))
                        continue;

                    // PB is the one exception: its QR code page uses its own address instead of
                    // the RS one, in both environments.
                    if (uf == (short)Estados.PB && servico == QRCODE)
                    {
                        url = "http://www.receita.pb.gov.br/bpe/qrCode";
                    }

                    // Keyed under the target state, so UrlDe finds these on its first lookup
                    // without needing the RS fallback.
                    urls[Chave(uf, tpAmb, servico, versao)] = url;
                }
            }
        }

        /// <summary>
        /// Authorization maps to the BPE_TM service, not RECEPCAO. Because BPE_TM exists only for
        /// RS and the SVRS states, this throws UrlDoServicoNaoEncontradoException for the five
        /// EmissorProprio states.
        /// </summary>
        public string UrlDeAutorizacao(short uf, short tpAmb, string versao)
        {
            return UrlDe(uf, tpAmb, BPE_TM, versao);
        }

        public string UrlDeRecepcaoEvento(short uf, short tpAmb, string versao)
        {
            return UrlDe(uf, tpAmb, RECEPCAO_EVENTO, versao);
        }

        public string UrlDeConsulta(short uf, short tpAmb, string versao)
        {
            return UrlDe(uf, tpAmb, CONSULTA, versao);
        }

        public string UrlDeConsultaStatus(short uf, short tpAmb, string versao)
        {
            return UrlDe(uf, tpAmb, STATUS_SERVICO, versao);
        }

        public string UrlDeQrcode(short uf, short tpAmb, string versao)
        {
            return UrlDe(uf, tpAmb, QRCODE, versao);
        }

        /// <summary>
        /// Tries the exact key first and then, for a state outside EmissorProprio, the RS key with
        /// the same environment, service and version. Example: MG with BPE_TM has no entry and MG
        /// is in EmissorProprio, so it throws. A state code found in neither list, asking for
        /// CONSULTA with "1.00", gets the RS CONSULTA address of that environment.
        /// </summary>
        public string UrlDe(short uf, short tpAmb, string servico, string versao)
        {
            var chave = $"{uf}_{tpAmb}_{servico}_{versao}";
            if (Urls.TryGetValue(chave, out var url))
                return NoEnderecoDaSefaz(url);

            // In practice this is reached only for state codes absent from the table, since every
            // SVRS state already holds copies; for EmissorProprio states a miss is final.
            if (!EmissorProprio.Contains(uf))
            {
                chave = $"{(short)Estados.RS}_{tpAmb}_{servico}_{versao}";
                if (Urls.TryGetValue(chave, out url))
                    return NoEnderecoDaSefaz(url);
            }

            // Only the environment is recorded; the state, service and version of the failed
            // lookup are lost.
            throw new UrlDoServicoNaoEncontradoException(tpAmb.To<int>(),
                $"Não foi encontrado Url para o Serviço no Ambiente [{tpAmb}]");
        }

        /// <summary>
        /// With the UrlDaSefaz setting, the address keeps its path and takes scheme, host and port
        /// from the setting.
        /// </summary>
        private static string NoEnderecoDaSefaz(string url)
        {
            // Read on every call, so a changed setting applies to the next lookup; an empty or
            // whitespace value returns the address as registered.
            var sefaz = Properties.Settings.Default.UrlDaSefaz;
            // PathAndQuery starts with "/", so it replaces any path in the setting, and a fragment
            // in the registered address is dropped. For example, a setting with host H, port 8443
            // and path /x, combined with /ws/bpeConsulta/bpeConsulta.asmx, yields
            // H:8443/ws/bpeConsulta/bpeConsulta.asmx. A setting that is not an absolute URI makes
            // new Uri throw.
            return string.IsNullOrWhiteSpace(sefaz) ? url : new Uri(new Uri(sefaz), new Uri(url).PathAndQuery).ToString();
        }
    }
}
