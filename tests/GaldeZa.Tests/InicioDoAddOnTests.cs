/*
 * Runs the add-on's entry point once and checks what it leaves behind: culture, connection, user
 * and connection-string bindings, SQL dialect, the refused-licence message, menu creation, the
 * invoice form hook and shutdown handling. Tests after the first reuse that started state, and one
 * test also opens the emitter form to check its choices.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using GaldeZa.Bpe.UI;
using GaldeZa.Bpe.UI.Configuracoes;
using GaldeZa.Bpe.UI.Inicializacao.Menus;
using GaldeZa.Bpe.UI.SboForms;
using GaldeZa.Dominio.Contexto;
using GaldeZa.Infra.BancoDeDados;
using Nampula.DI;
using Nampula.DI.SqlDialects;
using Nampula.UI;
using SAPbouiCOM;
using Xunit;

namespace GaldeZa.Tests
{
    public class InicioDoAddOnTests
    {
        /// <summary>
        /// Lazy runs Main only once for all the tests and captures console output, restoring the
        /// original writer even if Main throws; a thrown exception is cached and rethrown to every
        /// reader.
        /// </summary>
        private static readonly Lazy<string> Inicio = new Lazy<string>(() =>
        {
            var saida = new StringWriter();
            var console = Console.Out;
            Console.SetOut(saida);
            try
            {
                typeof(Program).Assembly.EntryPoint.Invoke(null, null);
            }
            finally
            {
                Console.SetOut(console);
            }

            return saida.ToString();
        });

        private static SAPbouiCOM.Application Sap => ApplicationSAP.GetInstance().SAPApp;

        [Fact]
        public void Main_ConectaAoSapVinculaUsuarioEConexaoEParaNaLicencaRecusada()
        {
            var barraDeStatus = Inicio.Value;

            Assert.Equal("pt-BR", CultureInfo.DefaultThreadCurrentCulture.Name);
            Assert.Equal("SBODEMOBR", Connection.Instance.ConnectionParameter.CompanyDb);
            Assert.True(ApplicationSAP.GetInstance().CompanySbo.Connected);
            Assert.Equal(SAPbobsCOM.BoDataServerTypes.dst_MSSQL2019, SqlDialectFactory.Generator);
            Assert.Contains("o servidor de licenças recusou", barraDeStatus);
            var usuario = AppBpeModule.Instance.Get<IUsuarioDoSapConectado>();
            Assert.Equal(1, usuario.UserId);
            Assert.Equal("manager", usuario.UserName);
            Assert.Equal("DBInvOne", AppBpeModule.Instance.Get<IDbConnectionString>().BancoDoAddon);
        }

        [Fact]
        public void CriacaoDosMenus_AdicionaOMenuEObservaAFaturaDoSap()
        {
            // Read only to make sure Main has run.
            Inicio.Value.ToString();

            CriarMenus();
            // An item event for form type 133 must make the add-on register an InvoiceForm under
            // the event's form UID.
            Sap.RaiseItemEvent("F_7", new ItemEvent { FormTypeEx = "133" });

            Assert.True(Sap.Menus.Exists(CriadorDeMenus.MenuId));
            Assert.Contains(FormSystemManager.Instance().Forms, f => f is InvoiceForm && f.FormUID == "F_7");
        }

        [Fact]
        public void EncerramentoDoSap_RemoveOMenuETerminaOLacoDeMensagens()
        {
            Inicio.Value.ToString();
            CriarMenus();
            // WinForms needs an STA thread with its own message loop. Once the window shows, the
            // shutdown event is raised, and the loop must end for Join to return within 30
            // seconds.
            var laco = new Thread(() =>
            {
                var janela = new System.Windows.Forms.Form();
                janela.Shown += (s, e) => Sap.RaiseAppEvent(BoAppEventTypes.aet_ShutDown);
                System.Windows.Forms.Application.Run(janela);
            });
            laco.SetApartmentState(ApartmentState.STA);

            laco.Start();

            Assert.True(laco.Join(TimeSpan.FromSeconds(30)));
            Assert.False(Sap.Menus.Exists(CriadorDeMenus.MenuId));
        }

        [Fact]
        public void EmitenteForm_AbreComSuasEscolhas()
        {
            using (var form = new EmitenteForm())
            {
                form.Show();

                Assert.True(form.Visible);
                Assert.Equal("Cinco", EmitenteForm.tentativasDeConexao[5]);
                Assert.Equal(new object[] { 3, 4, 5, 6 }, EmitenteForm.tempoDeEspera.Keys);
            }
        }

        private static void CriarMenus()
        {
            // Calls the private startup handler by name, so renaming app_OnStartCreateMenu or
            // changing its parameters breaks these tests.
            typeof(Program).GetMethod("app_OnStartCreateMenu", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { Nampula.UI.Application.GetInstance(), new ApplicationEventArgs() });
        }
    }
}
