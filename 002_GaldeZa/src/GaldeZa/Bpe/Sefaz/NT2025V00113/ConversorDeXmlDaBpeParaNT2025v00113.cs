/*
 * Turns a bus-ticket billing record into the XML that is sent for authorisation, optionally signs
 * it, and turns the service's replies back into result objects. It also builds and reads
 * cancellation events. For authorisation, ObterXmlNfeAutorizacao either reuses XML already stored
 * on the request or builds a TBPeTM from the NotaFiscalBilhete. To build it, CarregarInfBpe calls
 * one Obter* helper per section, and the tax helpers branch on CST codes and lookup tables in
 * Consts. Every document is produced by SerializacaoDeXml and then loaded into an XmlDocument
 * through ComoDocument. Reply and proc methods deserialize the sent and returned XML and either
 * copy fields out or wrap both in one container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GaldeZa.Dominio.Bpe.Impressoes;
using GaldeZa.Dominio.Bpe.Mapper;
using GaldeZa.Dominio.Bpe.Sefaz;
using GaldeZa.Dominio.Contexto;
using GaldeZa.Dominio.Nfe.Bpe;
using GaldeZa.Dominio.Sbo;
using GaldeZa.Tipos;

namespace GaldeZa.Bpe.Sefaz.NT2025V00113
{
    public class ConversorDeXmlDaBpeParaNT2025v00113 : IConversorDeXmlDaBpe
    {
        /// <summary>
        /// Assigned only by the three-argument constructor; the one-argument constructor leaves all
        /// three injected fields other than _assinador unset.
        /// </summary>
        private readonly IVersaoDoAplicativo _versaoDoAplicativo;
        private readonly GaldeZa.Sefaz.IAssinador _assinador;
        /// <summary>
        /// Read only in ObterIde, and only when the emitter configuration asks for server time, so
        /// the one-argument constructor works only while that flag is off.
        /// </summary>
        private readonly IDataDoServidor _dataDoServidor;
        public const string SHORT_DATE_FORMAT = "yyyy-MM-dd";
        /// <summary>
        /// Format used to parse dhRecbto from the authorisation protocol; zzz reads the UTC offset,
        /// such as -03:00.
        /// </summary>
        public const string W3_C_DATE_FORMAT = "yyyy-MM-ddTHH:mm:sszzz";

        public ConversorDeXmlDaBpeParaNT2025v00113(GaldeZa.Sefaz.IAssinador assinador)
        {
            _assinador = assinador;
        }

        public ConversorDeXmlDaBpeParaNT2025v00113(IVersaoDoAplicativo versaoDoAplicativo, GaldeZa.Sefaz.IAssinador assinador, IDataDoServidor dataDoServidor)
        {
            _versaoDoAplicativo = versaoDoAplicativo;
            _assinador = assinador;
            _dataDoServidor = dataDoServidor;
        }

        /// <summary>
        /// Chooses its source in a fixed order: XmlDeEnvioManual first, then XmlContingencia, and
        /// only when both are null or empty does it build new XML from the ticket. Whichever branch
        /// runs, signing happens only when deveAssinar is true, and the "BPeTM" and "infBPe"
        /// element names passed to the signer are the same in all three branches.
        /// </summary>
        public XmlDocument ObterXmlNfeAutorizacao(RequisicaoBpeEnvio requisicao, bool deveAssinar = false)
        {
            if (!string.IsNullOrEmpty(requisicao.XmlDeEnvioManual))
            {
                var _bpeMManual = requisicao.XmlDeEnvioManual.ConvertStringXMLToObject<TBPeTM>();
                // Clearing the deserialized Signature before serializing again means the stored
                // signature is never carried over, so the output is either unsigned or carries
                // only the signature added below.
                _bpeMManual.Signature = null;

                var _xmlManual = GaldeZa.Bpe.Sefaz.NT2025V00113.SerializacaoDeXml.ClasseParaXmlString(_bpeMManual);
                _xmlManual = deveAssinar ? _assinador.Assinar(requisicao.Certificate2, _xmlManual, "BPeTM", "infBPe") : _xmlManual;

                return ComoDocument(_xmlManual);
            }

            // Reached only when no manual XML was given; it follows the same steps as the manual
            // branch.
            if (!string.IsNullOrEmpty(requisicao.XmlContingencia))
            {
                var _bpeM = requisicao.XmlContingencia.ConvertStringXMLToObject<TBPeTM>();
                _bpeM.Signature = null;

                var _xmlContingencia = GaldeZa.Bpe.Sefaz.NT2025V00113.SerializacaoDeXml.ClasseParaXmlString(_bpeM);
                _xmlContingencia = deveAssinar ? _assinador.Assinar(requisicao.Certificate2, _xmlContingencia, "BPeTM", "infBPe") : _xmlContingencia;

                return ComoDocument(_xmlContingencia);
            }

            var xml = ObterXmlDeAutorizacao(requisicao);
            var xmlAssinado = deveAssinar ? _assinador.Assinar(requisicao.Certificate2, xml, "BPeTM", "infBPe") : xml;
            return ComoDocument(xmlAssinado);
        }

        /// <summary>
        /// Wraps the filled infBPe in a new TBPeTM and serializes it; no Signature is set here, so
        /// signing is left to the caller.
        /// </summary>
        private string ObterXmlDeAutorizacao(RequisicaoBpeEnvio requisicao)
        {
            var _infBpe = new TBPeTMInfBPe();

            var bpeM = new TBPeTM
            {
                infBPe = CarregarInfBpe(requisicao, _infBpe)
            };

            return GaldeZa.Bpe.Sefaz.NT2025V00113.SerializacaoDeXml.ClasseParaXmlString(bpeM);
        }

        /// <summary>
        /// Mutates the caller's NotaFiscalBilhete: RemoverSimbolos runs before any field is read,
        /// so every section below sees the cleaned values. The Id is the literal prefix "BPe"
        /// followed by ChaveDeAcesso.
        /// </summary>
        private TBPeTMInfBPe CarregarInfBpe(RequisicaoBpeEnvio requisicao, TBPeTMInfBPe infBpe)
        {
            var notaFiscal = requisicao.NotaFiscalBilhete;

            notaFiscal.RemoverSimbolos();
            infBpe.Id = "BPe" + notaFiscal.ChaveDeAcesso;
            infBpe.versao = notaFiscal.versao;
            infBpe.ide = ObterIde(notaFiscal, requisicao);
            infBpe.emit = ObterEmit(notaFiscal);
            infBpe.detBPeTM = ObterDetalhes(notaFiscal);
            infBpe.total = ObterTotal(notaFiscal);
            infBpe.autXML = ObterAutXML(notaFiscal);
            infBpe.infAdic = ObterInfAdic(notaFiscal);
            infBpe.infRespTec = ObterInfRespTec(notaFiscal);

            return infBpe;
        }

        /// <summary>
        /// dhEmi normally comes from DataDeEmissao converted to UTC text.
        /// </summary>
        private TBPeTMInfBPeIde ObterIde(NotaFiscalBilhete notaFiscal, RequisicaoBpeEnvio requisicao)
        {
            var _ide = new TBPeTMInfBPeIde();
            var _dataUtcBpe = notaFiscal.DataDeEmissao.ParseToUtcDateFomart();
            // With server time enabled, the day comes from DataDeEmissao and the clock time from
            // the server. For example, an emission day stored at 00:00:00 and a server reading of
            // 14:05:30 give that day at 14:05:30, which is then converted to UTC.
            if (requisicao.ConfiguracaoDoEmitente.HoraDoServidorParaEmissao)
            {
                var data = _dataDoServidor.DataAgora();
                _dataUtcBpe = new DateTime(notaFiscal.DataDeEmissao.Year, notaFiscal.DataDeEmissao.Month, notaFiscal.DataDeEmissao.Day, data.Hour, data.Minute, data.Second).ParseToUtcDateFomart();
            }

            _ide.cUF = notaFiscal.Uf.ParseEnumItem<TCodUfIBGE>("cUF");
            _ide.tpAmb = notaFiscal.Ambiente.ParseEnumItem<TAmb>("tpAmb");
            _ide.mod = TModBPe.Item63;
            _ide.serie = notaFiscal.Serie.To<string>();
            _ide.nBP = notaFiscal.Numero.To<string>();
            // Left-pads cNF to eight characters, so "1234" becomes "00001234"; longer values are
            // kept as they are.
            _ide.cBP = notaFiscal.cNF.PadLeft(8, '0');
            _ide.cDV = notaFiscal.cDV;
            _ide.modal = notaFiscal.ModalidadeDeTransporte.ParseEnumItem<TBPeInfBPeIdeModal>("modal");
            _ide.dhEmi = _dataUtcBpe;
            // DateTime.MinValue marks an unset competence date, and in that case the emission date
            // is sent in its place.
            _ide.dCompet = notaFiscal.DataDeCompetencia == DateTime.MinValue ? notaFiscal.DataDeEmissao.ParseToFormatAAAA_MM_DD() : notaFiscal.DataDeCompetencia.ParseToFormatAAAA_MM_DD();
            _ide.tpEmis = notaFiscal.tpEmis.ParseEnumItem<TBPeTMInfBPeIdeTpEmis>("tpEmis");
            _ide.verProc = notaFiscal.VersaoAplicativo;
            _ide.tpBPe = TTipoBPeTM.Item4;
            // CFOP is taken only from the first line. First() throws on an empty Linhas, because
            // the null-conditional operators guard against nulls, not against an empty sequence.
            _ide.CFOP = notaFiscal?.Linhas?.First()?.Cfop;
            // dhCont and xJust are filled only when contingencia_informar is true; otherwise they
            // stay null.
            _ide.dhCont = notaFiscal.contingencia_informar ? notaFiscal.dhCont.ParseToUtcDateFomart() : null;
            _ide.xJust = notaFiscal.contingencia_informar ? notaFiscal.xJust : null;
            _ide.gCompraGov = ObterCompraGevernamental(notaFiscal);

            return _ide;
        }

        /// <summary>
        /// Returns null unless compra_governamental_informar is set. When it is set, the entity
        /// type is parsed into TEnteGov and the reduction percentage is formatted with
        /// ParseTo_TDec_1302.
        /// </summary>
        private TCompraGovReduzido ObterCompraGevernamental(NotaFiscalBilhete notaFiscal)
        {
            if (!notaFiscal.compra_governamental_informar)
            {
                return null;
            }

            return new TCompraGovReduzido
            {
                tpEnteGov = notaFiscal.TpEntidadeGov.ParseEnumItem<TEnteGov>("tpEnteGov"),
                pRedutor = notaFiscal.PercentualRedGov.ParseTo_TDec_1302()
            };
        }

        /// <summary>
        /// Copies the emitter's fiscal data, with each text capped by MaxLengthOrNull: 14 for CNPJ,
        /// IE and IEST, 60 for the names, 15 for IM, 7 for CNAE and 20 for TAR. CRT is parsed from
        /// RegimeDeTributacao.
        /// </summary>
        private TBPeTMInfBPeEmit ObterEmit(NotaFiscalBilhete notaFiscal)
        {
            return new TBPeTMInfBPeEmit
            {
                CNPJ = notaFiscal.Emitente.IdFiscal.Cnpj.MaxLengthOrNull(14),
                IE = notaFiscal.Emitente.IdFiscal.IE.MaxLengthOrNull(14),
                IEST = notaFiscal.Emitente.IdFiscal.IEUFDest.MaxLengthOrNull(14),
                xNome = notaFiscal.Emitente.RazaoSocial.MaxLengthOrNull(60),
                xFant = notaFiscal.Emitente.NomeFantasia.MaxLengthOrNull(60),
                IM = notaFiscal.Emitente.IdFiscal.IM.MaxLengthOrNull(15),
                CNAE = notaFiscal.Emitente.IdFiscal.Cnae.MaxLengthOrNull(7),
                CRT = notaFiscal.RegimeDeTributacao.ParseEnumItem<TBPeTMInfBPeEmitCRT>("CRT"),
                enderEmit = ObterEnderecoEmit(notaFiscal),
                TAR = notaFiscal.AutorizacaoRegular.MaxLengthOrNull(20),
            };
        }

        /// <summary>
        /// Same capping approach for the address: 60 for most text fields, 7 for the municipality
        /// code, 8 for CEP, 2 for UF and 12 for the phone number.
        /// </summary>
        private TEndeEmi ObterEnderecoEmit(NotaFiscalBilhete notaFiscal)
        {
            return new TEndeEmi
            {
                xLgr = notaFiscal.Emitente.Endereco.Rua.MaxLengthOrNull(60),
                nro = notaFiscal.Emitente.Endereco.Numero.MaxLengthOrNull(60),
                xCpl = notaFiscal.Emitente.Endereco.Complemento.MaxLengthOrNull(60),
                xBairro = notaFiscal.Emitente.Endereco.Bairro.MaxLengthOrNull(60),
                cMun = notaFiscal.Emitente.Endereco.Ibge.MaxLengthOrNull(7),
                xMun = notaFiscal.Emitente.Endereco.Cidade.MaxLengthOrNull(60),
                CEP = notaFiscal.Emitente.Endereco.Cep.MaxLengthOrNull(8),
                UF = notaFiscal.Emitente.Endereco.Uf.MaxLengthOrNull(2),
                fone = notaFiscal.Emitente.Telefone.MaxLengthOrNull(12),
                email = notaFiscal.Emitente.Email.MaxLengthOrNull(60),
            };
        }

        /// <summary>
        /// Always yields a one-element array: a single trip group for the whole ticket, with one
        /// det entry per line in Linhas order.
        /// </summary>
        private TBPeTMInfBPeDetBPeTM[] ObterDetalhes(NotaFiscalBilhete notaFiscal)
        {
            var _detbpeTM = new TBPeTMInfBPeDetBPeTM
            {
                UFIniViagem = notaFiscal.UfIniciaoViagem,
                UFFimViagem = notaFiscal.UfFimViagem,
                UFFimViagemSpecified = !string.IsNullOrEmpty(notaFiscal.UfFimViagem),
                placa = notaFiscal.PlacaColetivo.MaxLengthOrNull(20),
                prefixo = notaFiscal.PrefixoL.MaxLengthOrNull(20),
                idEqpCont = notaFiscal.IdentificadorContador,
                det = notaFiscal.Linhas.Select(linha => ObterDetalhes(linha)).ToArray(),
            };

            return new List<TBPeTMInfBPeDetBPeTM>
            {
                _detbpeTM,
            }.ToArray();
        }

        /// <summary>
        /// Builds the det entry for one line, with its own tax group from ObterImposto and its own
        /// component list. Counters and passenger count are capped at 20 characters, and vBP is
        /// formatted with ParseTo_TDec_1302.
        /// </summary>
        private TBPeTMInfBPeDetBPeTMDet ObterDetalhes(NotaFiscalLinha linha)
        {
            return new TBPeTMInfBPeDetBPeTMDet
            {
                cMunIni = linha.MunicipioInicioViagem.MaxLengthOrNull(7),
                cMunFim = linha.MunicipioFimViagem.MaxLengthOrNull(7),
                nContInicio = linha.ContadorInicial.MaxLengthOrNull(20),
                nContFim = linha.ContadorFinal.MaxLengthOrNull(20),
                qPass = linha.QtdPassagens.To<string>().MaxLengthOrNull(20),
                vBP = linha.ValorTotal.ParseTo_TDec_1302(),
                nViagem = linha.NumeroViagem,
                imp = ObterImposto(linha),
                Comp = ObterComponenteDeViagem(linha)
            };
        }

        /// <summary>
        /// Gives each line exactly one component. The name falls back to "VT" when NomeComponente
        /// is empty and is otherwise capped at 15 characters.
        /// </summary>
        private TBPeTMInfBPeDetBPeTMDetComp[] ObterComponenteDeViagem(NotaFiscalLinha linha)
        {
            var _comp = new TBPeTMInfBPeDetBPeTMDetComp
            {
                xNome = string.IsNullOrEmpty(linha.NomeComponente) ? "VT" : linha.NomeComponente.MaxLengthOrNull(15),
                qComp = linha.QtdPassagens.To<string>().MaxLengthOrNull(5).PadLeft(5, '0')
            };

            return new List<TBPeTMInfBPeDetBPeTMDetComp>
            {
                _comp
            }.ToArray();
        }

        /// <summary>
        /// The ICMS group depends on the Simples Nacional flag. Simples Nacional lines always get
        /// the fixed SN group, whatever their CST. Other lines get the CST-based group from
        /// ObterIcms, and when that returns null no ICMS element is set. IBSCBS is filled
        /// separately, whichever ICMS path was taken.
        /// </summary>
        private TBPeTMInfBPeDetBPeTMDetImp ObterImposto(NotaFiscalLinha linha)
        {
            var imp = new TBPeTMInfBPeDetBPeTMDetImp();
            object icms = null;
            var impostoIcms = ObterIcms(linha);

            if (linha.SimplesNacional)
            {
                icms = ObterImpostoIcmsSn(linha.CstCode);
            }
            else
            {
                icms = impostoIcms;
            }

            if (icms != null)
            {
                imp.ICMS = new TImp
                {
                    Item = icms
                };
            }

            imp.IBSCBS = ObterIbsCbs(linha);
            return imp;
        }

        /// <summary>
        /// Returns null unless the line's CBS has tax or the line is flagged with immunity under
        /// the reform.
        /// </summary>
        private TTribBPe ObterIbsCbs(NotaFiscalLinha linha)
        {
            var deveEnviar = linha.CBS.TemImposto || linha.CSTReformaComImunidade;
            if (!deveEnviar)
            {
                return null;
            }

            // The CST is cClassTrib shortened by MaxLength(3), while the full cClassTrib is sent
            // unchanged next to it.
            var codigoDaSituacaoTributaria = linha.CBS.CclassTrib.MaxLength(3);
            var tribBPe = new TTribBPe
            {
                CST = codigoDaSituacaoTributaria,
                cClassTrib = linha.CBS.CclassTrib,
            };

            // The CST is converted to an int and looked up in Consts.GrupoCst; "000" becomes 0.
            // When the key is missing, or the group is not one handled below, only CST and
            // cClassTrib are sent.
            if (Consts.GrupoCst.TryGetValue(tribBPe.CST.To<int>(), out var grupoCst))
            {
                switch (grupoCst)
                {
                    case "410":
                        CarregarEstornoDeCredito(linha, tribBPe);
                        break;

                    case "000":
                    case "200":
                        CarregarTcibs(linha, tribBPe, grupoCst);
                        break;

                    default:
                        break;
                }
            }

            return tribBPe;
        }

        /// <summary>
        /// Each line's vIBS is the UF value plus the municipal value. For example, 1.50 and 0.50
        /// give "2.00", because every amount here is formatted to two decimals. The CBS, UF and
        /// municipal groups each carry their rate and their value.
        /// </summary>
        private void CarregarTcibs(NotaFiscalLinha linha, TTribBPe imposto, string grupoCst)
        {
            var gIbs = new TCIBS()
            {
                vBC = linha.CBS.BaseCalculo.ParseToString(2),
                vIBS = (linha.IBSMUN.ValorImposto + linha.IBSUF.ValorImposto).ParseToString(2),
                gCBS = new TCIBSGCBS()
                {
                    pCBS = linha.CBS.Aliquota.ParseToString(2),
                    vCBS = linha.CBS.ValorImposto.ParseToString(2),
                },
                gIBSUF = new TCIBSGIBSUF()
                {
                    pIBSUF = linha.IBSUF.Aliquota.ParseToString(2),
                    vIBSUF = linha.IBSUF.ValorImposto.ParseToString(2),
                },
                gIBSMun = new TCIBSGIBSMun()
                {
                    pIBSMun = linha.IBSMUN.Aliquota.ParseToString(2),
                    vIBSMun = linha.IBSMUN.ValorImposto.ParseToString(2),
                }
            };

            // Reduction data is added only for group "200". CarregarReducao writes into the gCBS,
            // gIBSUF and gIBSMun objects created just above, so it has to run after they exist.
            if (grupoCst == "200")
            {
                CarregarReducao(linha, gIbs);
            }

            imposto.gIBSCBS = gIbs;
        }

        /// <summary>
        /// Fills the same pair of values in each of the three groups: U_Reducao2 as the rate
        /// reduction and PercentualAliquotaEfetiva as the effective rate.
        /// </summary>
        private void CarregarReducao(NotaFiscalLinha linha, TCIBS tIbs)
        {
            tIbs.gCBS.gRed = new TRed()
            {
                pRedAliq = linha.CBS.U_Reducao2.ParseToString(2),
                pAliqEfet = linha.CBS.PercentualAliquotaEfetiva.ParseToString(2)
            };

            tIbs.gIBSUF.gRed = new TRed()
            {
                pRedAliq = linha.IBSUF.U_Reducao2.ParseToString(2),
                pAliqEfet = linha.IBSUF.PercentualAliquotaEfetiva.ParseToString(2)
            };

            tIbs.gIBSMun.gRed = new TRed()
            {
                pRedAliq = linha.IBSMUN.U_Reducao2.ParseToString(2),
                pAliqEfet = linha.IBSMUN.PercentualAliquotaEfetiva.ParseToString(2)
            };
        }

        /// <summary>
        /// Within group "410", the credit-reversal group is added only for the exact cClassTrib
        /// "410026"; any other class in that group gets nothing extra.
        /// </summary>
        private void CarregarEstornoDeCredito(NotaFiscalLinha linha, TTribBPe tribBPe)
        {
            if (linha.CBS.CclassTrib == "410026")
            {
                CarregarEstornoCred(linha, tribBPe);
            }
        }

        /// <summary>
        /// The IBS reversal is the UF tax plus the municipal tax, and the CBS reversal is the CBS
        /// tax, each formatted to two decimals.
        /// </summary>
        private void CarregarEstornoCred(NotaFiscalLinha linha, TTribBPe tribBPe)
        {
            tribBPe.gEstornoCred = new TEstornoCred()
            {
                vIBSEstCred = (linha.IBSMUN.ValorImposto + linha.IBSUF.ValorImposto).ParseToString(2),
                vCBSEstCred = linha.CBS.ValorImposto.ParseToString(2),
            };
        }

        /// <summary>
        /// Returns the same fixed CST and indSN items on every call, whatever cstCode is passed.
        /// </summary>
        private object ObterImpostoIcmsSn(string cstCode)
        {
            return new TImpICMSSN
            {
                CST = TImpICMSSNCST.Item90,
                indSN = TImpICMSSNIndSN.Item1,
            };
        }

        /// <summary>
        /// Picks the ICMS group from the last two CST digits in CstSuffix. The suffixes 40, 41, 45
        /// and 51 all share the ICMS45 shape. Any other suffix returns null, so the line is sent
        /// without an ICMS group.
        /// </summary>
        private object ObterIcms(NotaFiscalLinha linha)
        {
            switch (linha.CstSuffix)
            {
                case "00":
                    return ObterImpostoIcms00(linha);

                case "20":
                    return ObterImpostoIcms20(linha);

                case "45":
                case "40":
                case "41":
                case "51":
                    return ObterImpostoIcms45(linha);

                case "90":
                    return ObterImpostoIcms90(linha);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Every Icms read uses ?., so a line with no Icms object produces null fields here instead
        /// of an exception.
        /// </summary>
        private object ObterImpostoIcms00(NotaFiscalLinha linha)
        {
            return new TImpICMS00
            {
                CST = TImpICMS00CST.Item00,
                vBC = linha.Icms?.BaseCalculo.ParseToString(2),
                pICMS = linha.Icms?.Aliquota.ParseToString(2),
                vICMS = linha.Icms?.ValorImposto.ParseToString(2),
            };
        }

        /// <summary>
        /// Besides base, rate and value, this variant sends the relief amount, the benefit code
        /// capped at ten characters, and the base reduction taken from U_Reducao1.
        /// </summary>
        private object ObterImpostoIcms20(NotaFiscalLinha linha)
        {
            return new TImpICMS20
            {
                CST = TImpICMS20CST.Item20,
                vBC = linha.Icms?.BaseCalculo.ParseToString(2),
                pICMS = linha.Icms?.Aliquota.ParseToString(2),
                vICMS = linha.Icms?.ValorImposto.ParseToString(2),
                vICMSDeson = linha.Icms?.ValorDesoneracao.ParseToString(2),
                cBenef = linha.Icms?.CodigoBeneficio.MaxLengthOrNull(10),
                pRedBC = linha.Icms?.U_Reducao1.ParseToString(2)
            };
        }

        /// <summary>
        /// The CST enum is parsed from the line's own suffix, so one method serves all four
        /// suffixes that lead here.
        /// </summary>
        private object ObterImpostoIcms45(NotaFiscalLinha linha)
        {
            return new TImpICMS45
            {
                CST = linha.CstSuffix.ParseEnumItem<TImpICMS45CST>("CST"),
                vICMSDeson = linha.Icms?.ValorDesoneracao.ParseToString(2),
                cBenef = linha.Icms?.CodigoBeneficio.MaxLengthOrNull(10),
            };
        }

        /// <summary>
        /// Here the base reduction comes from U_ReduICMS, not from U_Reducao1 as in the 20 variant,
        /// and vCred is filled from the same ValorImposto as vICMS.
        /// </summary>
        private object ObterImpostoIcms90(NotaFiscalLinha linha)
        {
            return new TImpICMS90
            {
                CST = TImpICMS90CST.Item90,
                pRedBC = linha.Icms?.U_ReduICMS.ParseToString(2),
                vBC = linha.Icms?.BaseCalculo.ParseToString(2),
                pICMS = linha.Icms?.Aliquota.ParseToString(2),
                vICMS = linha.Icms?.ValorImposto.ParseToString(2),
                vCred = linha.Icms?.ValorImposto.ParseToString(2),
                vICMSDeson = linha.Icms?.ValorDesoneracao.ParseToString(2),
                cBenef = linha.Icms?.CodigoBeneficio.MaxLengthOrNull(10),
            };
        }

        /// <summary>
        /// Both vBP and vTotDFe are the same sum of ValorTotal over all lines. qPass is the sum of
        /// the passenger counts, capped at six characters.
        /// </summary>
        private TBPeTMInfBPeTotal ObterTotal(NotaFiscalBilhete notaFiscal)
        {
            var totalDaBpe = new TBPeTMInfBPeTotal();
            totalDaBpe.qPass = notaFiscal.Linhas.Sum(c => c.QtdPassagens).To<string>().MaxLengthOrNull(6);
            totalDaBpe.vBP = notaFiscal.Linhas.Sum(c => c.ValorTotal)?.ParseToString(2);
            totalDaBpe.ICMSTot = ObterTotalIcms(notaFiscal);
            totalDaBpe.IBSCBSTot = ObterIBSCBSTot(notaFiscal);
            totalDaBpe.vTotDFe = notaFiscal.Linhas.Sum(c => c.ValorTotal)?.ParseToString(2);

            return totalDaBpe;
        }

        /// <summary>
        /// Returns null unless ConsiderarReformaTributaria is true and at least one line meets the
        /// same condition that ObterIbsCbs checks per line.
        /// </summary>
        private TIBSCBSTot ObterIBSCBSTot(NotaFiscalBilhete notaFiscal)
        {
            var ibscbs = notaFiscal.Linhas.Any(c => c.CBS.TemImposto || c.CSTReformaComImunidade);

            if (!notaFiscal.ConsiderarReformaTributaria || !ibscbs)
            {
                return null;
            }

            // Every sum in this method skips lines whose three-character CST is in
            // Consts.GrupoCstImune, so those lines' amounts never reach the totals.
            var gIBSUF_vDif_Sum = notaFiscal.Linhas.Where(c => !Consts.GrupoCstImune.Contains(c.CBS.CclassTrib.MaxLength(3)))?.Sum(v => v.IBSUF.ValorImposto);
            var gIBSMun_vDif_Sum = notaFiscal.Linhas.Where(c => !Consts.GrupoCstImune.Contains(c.CBS.CclassTrib.MaxLength(3)))?.Sum(v => v.IBSMUN.ValorImposto);
            var gIBSBaseCalculoSum = notaFiscal.Linhas.Where(c => !Consts.GrupoCstImune.Contains(c.CBS.CclassTrib.MaxLength(3)))?.Sum(v => v.CBS.BaseCalculo);
            var gIBSValorBaseOutrasSum = notaFiscal.Linhas.Where(c => !Consts.GrupoCstImune.Contains(c.CBS.CclassTrib.MaxLength(3)))?.Sum(v => v.CBS.ValorBaseOutras);
            // The total base adds each counted line's BaseCalculo and ValorBaseOutras. For
            // example, bases of 100 and 50 plus other bases of 10 and 0 give "160.00".
            var gIBSBaseCalculoSumeValorBaseOutras = gIBSBaseCalculoSum + gIBSValorBaseOutrasSum;

            return new TIBSCBSTot
            {
                vBCIBSCBS = gIBSBaseCalculoSumeValorBaseOutras.GetValueOrDefault().ParseToString(2),
                gIBS = new()
                {
                    gIBSUF = new()
                    {
                        vDif = notaFiscal.Linhas.Where(c => !Consts.GrupoCstImune.Contains(c.CBS.CclassTrib.MaxLength(3)))?.Sum(v => v.IBSUF.ValorDiferimento).ParseToString(2),
                        vDevTrib = decimal.Zero.ParseToString(2),
                        vIBSUF = notaFiscal.Linhas.Where(c => !Consts.GrupoCstImune.Contains(c.CBS.CclassTrib.MaxLength(3)))?.Sum(v => v.IBSUF.ValorImposto).ParseToString(2),
                    },
                    gIBSMun = new()
                    {
                        vDif = notaFiscal.Linhas.Where(c => !Consts.GrupoCstImune.Contains(c.CBS.CclassTrib.MaxLength(3)))?.Sum(v => v.IBSMUN.ValorDiferimento).ParseToString(2),
                        vDevTrib = decimal.Zero.ParseToString(2),
                        vIBSMun = notaFiscal.Linhas.Where(c => !Consts.GrupoCstImune.Contains(c.CBS.CclassTrib.MaxLength(3)))?.Sum(v => v.IBSMUN.ValorImposto).ParseToString(2),
                    },
                    vIBS = (gIBSUF_vDif_Sum + gIBSMun_vDif_Sum)?.ParseToString(2),
                },
                gCBS = new()
                {
                    vDif = notaFiscal.Linhas.Where(c => !Consts.GrupoCstImune.Contains(c.CBS.CclassTrib.MaxLength(3)))?.Sum(v => v.CBS.ValorDiferimento).ParseToString(2),
                    vDevTrib = decimal.Zero.ParseToString(2),
                    vCBS = notaFiscal.Linhas.Where(c => !Consts.GrupoCstImune.Contains(c.CBS.CclassTrib.MaxLength(3)))?.Sum(v => v.CBS.ValorImposto).ParseToString(2),
                },
                gEstornoCred = null,
            };
        }

        /// <summary>
        /// Sums base and ICMS value over every line, Simples Nacional lines and lines without an
        /// ICMS group included, reading Icms without a null check.
        /// </summary>
        private TBPeTMInfBPeTotalICMSTot ObterTotalIcms(NotaFiscalBilhete notaFiscal)
        {
            return new TBPeTMInfBPeTotalICMSTot
            {
                vBC = notaFiscal.Linhas.Sum(v => v.Icms.BaseCalculo).ParseToString(2),
                vICMS = notaFiscal.Linhas.Sum(v => v.Icms.ValorImposto).ParseToString(2),
            };
        }

        /// <summary>
        /// Returns null unless autorizacao_xml_informar is set. Otherwise it returns one entry per
        /// authorised party, in list order.
        /// </summary>
        private TBPeTMInfBPeAutXML[] ObterAutXML(NotaFiscalBilhete notaFiscal)
        {
            if (!notaFiscal.autorizacao_xml_informar)
            {
                return null;
            }

            var listaAutorizacao = new List<TBPeTMInfBPeAutXML>();

            foreach (var autorizacao in notaFiscal.NotaFiscalAutorizacao)
            {
                var autXML = new TBPeTMInfBPeAutXML
                {
                    ItemElementName = !string.IsNullOrWhiteSpace(autorizacao.CNPJ) ? ItemChoiceType4.CNPJ : ItemChoiceType4.CPF,
                    Item = !string.IsNullOrWhiteSpace(autorizacao.CNPJ) ? autorizacao.CNPJ.NoSimbols() : autorizacao.CPF.NoSimbols()
                };
                listaAutorizacao.Add(autXML);
            }
            return listaAutorizacao.ToArray();
        }

        /// <summary>
        /// Returns null only when both texts are empty. Each non-empty text has its line breaks
        /// converted by FormatarQuebraDeLinha and is then capped at 5000 characters.
        /// </summary>
        private TBPeTMInfBPeInfAdic ObterInfAdic(NotaFiscalBilhete notaFiscal)
        {
            if (string.IsNullOrEmpty(notaFiscal.InformacoesFisco) && string.IsNullOrEmpty(notaFiscal.InformacoesComplementares))
            {
                return null;
            }

            return new TBPeTMInfBPeInfAdic()
            {
                infAdFisco = !string.IsNullOrEmpty(notaFiscal.InformacoesFisco) ? notaFiscal.InformacoesFisco.FormatarQuebraDeLinha().MaxLengthOrNull(5000) : null,
                infCpl = !string.IsNullOrEmpty(notaFiscal.InformacoesComplementares) ? notaFiscal.InformacoesComplementares.FormatarQuebraDeLinha().MaxLengthOrNull(5000) : null,
            };
        }

        /// <summary>
        /// Copies the technical contact fields as they are, with no length capping.
        /// </summary>
        private TRespTec ObterInfRespTec(NotaFiscalBilhete notaFiscal)
        {
            return new TRespTec
            {
                CNPJ = notaFiscal.NotaFiscalResponsavelTecnico.CNPJ,
                xContato = notaFiscal.NotaFiscalResponsavelTecnico.Contato,
                email = notaFiscal.NotaFiscalResponsavelTecnico.Email,
                fone = notaFiscal.NotaFiscalResponsavelTecnico.Fone,
            };
        }

        /// <summary>
        /// Parses the string with XmlDocument.LoadXml, which throws XmlException on malformed
        /// input.
        /// </summary>
        public XmlDocument ComoDocument(string document)
        {
            var _document = new XmlDocument();
            _document.LoadXml(document);
            return _document;
        }

        /// <summary>
        /// Builds the result from the service's reply. The top-level status is always copied, and
        /// both the sent and the returned XML are stored on the result. cMsg and xMsg stay null
        /// when the reply has no infFisco block.
        /// </summary>
        public RequisicaoBpeRetorno ConverterRetornoBpeAutorizacao(string xmlDeEnvio, string xmlDoRetorno)
        {
            var obj = SerializacaoDeXml.XmlStringParaClasse<TRetBPe>(xmlDoRetorno);

            var retornoNFe = new RequisicaoBpeRetorno
            {
                tpAmb = obj.tpAmb.ParseEnumTo<short>(),
                cUF = obj.cUF.ParseEnumTo<short>(),
                verAplic = obj.verAplic,
                cStat = obj.cStat.To<short>(),
                xMotivo = obj.xMotivo,
                versao = obj.versao,
                cMsg = obj?.protBPe?.infFisco?.cMsg.To<short>(),
                xMsg = obj?.protBPe?.infFisco?.xMsg,
                DataRet = DateTime.Now,
                XmlEnvio = xmlDeEnvio,
                XmlRetorno = xmlDoRetorno,
            };

            // A Protocolo is attached only when the reply carries infProt; dhRecbto is parsed with
            // W3_C_DATE_FORMAT.
            if (obj?.protBPe?.infProt != null)
            {
                retornoNFe.Protocolo = new Protocolo
                {
                    tpAmb = obj.protBPe.infProt.tpAmb.ParseEnumTo<short>(),
                    verAplic = obj.protBPe.infProt.verAplic,
                    chBpe = obj.protBPe.infProt.chBPe,
                    dhRecbto = obj.protBPe.infProt.dhRecbto.ParseToDateTimeNullableXml(W3_C_DATE_FORMAT),
                    nProt = obj.protBPe.infProt.nProt,
                    digVal = obj.protBPe.infProt.digVal,
                    cStat = obj.protBPe.infProt.cStat.To<short>(),
                    xMotivo = obj.protBPe.infProt.xMotivo,
                    Id = obj.protBPe.infProt.Id,
                };
            }

            return retornoNFe;
        }

        /// <summary>
        /// Combines the BPeTM element of the sent XML with the protBPe element of the reply into a
        /// single proc document.
        /// </summary>
        public XmlDocument ObterXmlProc(NotaFiscalBilhete nota, string xmlEnvio, string xmlRetorno)
        {
            var req = SerializacaoDeXml.XmlStringParaClasse<TBPeTM>(xmlEnvio);
            var ret = SerializacaoDeXml.XmlStringParaClasse<TRetBPe>(xmlRetorno);
            var procMDFe = new bpeTMProc
            {
                BPeTM = req,
                protBPe = ret.protBPe,
            };

            return SerializacaoDeXml.ClasseParaXmlString(procMDFe).ComoDocument();
        }

        /// <summary>
        /// Both this method and ObterNotaFiscalImpressao below throw NotSupportedException on every
        /// call.
        /// </summary>
        public XmlDocument ObterXmlNfeAutorizacaoDaBpe(RequisicaoBpeEnvio requisicao)
        {
            throw new NotSupportedException();
        }

        public NotaFiscalImpressao ObterNotaFiscalImpressao(string procXml, NotaFiscalBilhete notaFiscal, Dominio.Bpe.Enumeradores.StatusEnum statusEnum)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the cancellation event and, when deveAssinar is true, signs it with "eventoBPe"
        /// and "infEvento" as the element names.
        /// </summary>
        public XmlDocument ObterXmlDoCancelamento(RequisicaoBpeEnvio requisicao, bool deveAssinar = false)
        {
            var xml = ObterXmlDeCancelamento(requisicao);
            var xmlAssinado = deveAssinar ? _assinador.Assinar(requisicao.Certificate2, xml, "eventoBPe", "infEvento") : xml;
            return ComoDocument(xmlAssinado);
        }

        /// <summary>
        /// Every identifying field comes from the stored ProcXml: the version, UF, environment and
        /// CNPJ from the authorised ticket, and the key from its protocol. Only the protocol
        /// number, reason and event date come from the request fields.
        /// </summary>
        private string ObterXmlDeCancelamento(RequisicaoBpeEnvio requisicao)
        {
            var bpeProc = SerializacaoDeXml.XmlStringParaClasse<bpeTMProc>(requisicao.ProcXml);

            var xmlCancelamento = SerializacaoDeXml.ClasseParaXmlString(new evCancBPe
            {
                descEvento = evCancBPeDescEvento.Cancelamento,
                nProt = requisicao.Protocolo,
                xJust = requisicao.Motivo,
            });

            // Loading the serialized cancellation detail into a document supplies the XmlElement
            // that detEvento.Any expects.
            var xmlDoc = ComoDocument(xmlCancelamento);

            return SerializacaoDeXml.ClasseParaXmlString(new TEvento
            {
                versao = bpeProc.BPeTM.infBPe.versao,

                infEvento = new TEventoInfEvento
                {
                    cOrgao = bpeProc.BPeTM.infBPe.ide.cUF.ParseEnumToString(),
                    tpAmb = bpeProc.BPeTM.infBPe.ide.tpAmb.ParseEnumToString(),
                    CNPJ = bpeProc.BPeTM.infBPe.emit.CNPJ,
                    chBPe = bpeProc.protBPe.infProt.chBPe,
                    dhEvento = requisicao.DataEvento.ParseToUtcDateFomart(),
                    tpEvento = "110111",
                    nSeqEvento = "1",
                    detEvento = new TEventoInfEventoDetEvento
                    {
                        versaoEvento = "1.00",
                        Any = xmlDoc.DocumentElement
                    },
                    Id = "ID110111" + bpeProc.protBPe.infProt.chBPe + "1".PadLeft(2, '0')
                }
            });
        }

        /// <summary>
        /// Unlike the authorisation reply, this one attaches no Protocolo; the status comes only
        /// from infEvento, with tpAmb and cOrgao converted to short.
        /// </summary>
        public RequisicaoBpeRetorno ConverterRetornoDoCancelamento(string xmlDeEnvio, string xmlDoRetorno)
        {
            var obj = SerializacaoDeXml.XmlStringParaClasse<TRetEvento>(xmlDoRetorno);

            return new RequisicaoBpeRetorno
            {
                tpAmb = obj.infEvento.tpAmb.To<short>(),
                cUF = obj.infEvento.cOrgao.To<short>(),
                verAplic = obj.infEvento.verAplic,
                cStat = obj.infEvento.cStat.To<short>(),
                xMotivo = obj.infEvento.xMotivo,
                versao = obj.versao,
                DataRet = DateTime.Now,
                XmlEnvio = xmlDeEnvio,
                XmlRetorno = xmlDoRetorno,
            };
        }

        /// <summary>
        /// Its parameters come in the reverse order of the other methods, reply first and sent XML
        /// second. It wraps the parsed sent event and the parsed reply in a TProcEvento with a
        /// fixed version of "1.00".
        /// </summary>
        public string ObterXmlProcEventoCancelamento(string xmlRetorno, string xmlEnvio)
        {
            var xmlEnvioCancelamento = SerializacaoDeXml.XmlStringParaClasse<TEvento>(xmlEnvio);
            var xmlRetornoCancelamento = SerializacaoDeXml.XmlStringParaClasse<TRetEvento>(xmlRetorno);
            var procCancelamento = new TProcEvento
            {
                eventoBPe = xmlEnvioCancelamento,
                retEventoBPe = xmlRetornoCancelamento,
                versao = "1.00",
            };

            return SerializacaoDeXml.ClasseParaXmlString(procCancelamento);
        }
    }
}
