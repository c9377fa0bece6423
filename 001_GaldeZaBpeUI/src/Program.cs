/*
 * Entry point and lifecycle handlers of the add-on. Main sets the pt-BR culture, attaches the
 * connection, shutdown and menu handlers, starts the Nampula application and runs the WinForms
 * loop on its main form. On connection, the handlers connect to SAP, pick the SQL dialect and
 * decide whether the environment is hosted, which sets the add-on database. They then register
 * connection, company and user bindings in the shared kernel, run database migrations and check
 * the license, in that order, because the migration runner resolves the connection binding
 * registered just before it. Helpers expose the current company database, the user and error
 * display to other screens.
 */
using InvoiceOne.DI;
using Nampula.DI;
using Nampula.DI.B1.Counties;
using Nampula.DI.B1.UserPermissions;
using Nampula.DI.B1.Users;
using Nampula.DI.SqlDialects;
using Nampula.UI;
using Nampula.UI.Helpers;
using SAPbobsCOM;
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using GaldeZa.Bpe.UI.Inicializacao.Menus;
using GaldeZa.Bpe.UI.SboForms;
using GaldeZa.Bpe.UI.Utilitarios;
using GaldeZa.DI;
using GaldeZa.Infra.BancoDeDados;
using GaldeZa.Infra.Migracoes.Bpe;
using BusinessPartner = Nampula.DI.B1.BusinessPartners.BusinessPartner;
using Environment = SAPbobsCOM.Environment;
using State = Nampula.DI.B1.States.State;
using GaldeZa.Tipos;
using IApplication = SAPbouiCOM.IApplication;
using Application = Nampula.UI.Application;
using Nampula.DI.B1.Helpers;
using GaldeZa.Dominio.Contexto;
using GaldeZa.Dominio.Sbo.Configuracoes;
using GaldeZa.Dominio.Sbo.Empresas;

namespace GaldeZa.Bpe.UI
{
    static class Program
    {
        /// <summary>
        /// Add-on database name used when the environment is not hosted.
        /// </summary>
        private const string ADDON_DB_NAME = "DBInvOne";
        private static bool _isHostedEnvironment;

        [STAThread]
        static void Main()
        {
            try
            {
                Application app = Application.GetInstance();

                SetCulture();

                app.OnStartConnection += app_OnStartConnection;
                app.OnShutDown += app_OnShutDown;
                app.OnStartCreateMenu += app_OnStartCreateMenu;
                // StartApplication returning false ends the program before any window loop starts.
                if (!app.StartApplication(LicenseAndPermissions.PrefixoBPe, eAppType.AnyCompany, null))
                    return;

                // The loop runs only when the main form still exists, i.e. it was not disposed
                // during startup.
                if (!app.MainForm().IsDisposed)
                    System.Windows.Forms.Application.Run(app.MainForm());
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "Mensagem do Sistema", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// método para fechar a app 
        /// </summary>
        private static void app_OnShutDown(object sender, ApplicationEventArgs e)
        {
            try
            {
                // Removes the add-on's top menu from the SAP client and closes the WinForms loop.
                // Any failure here is swallowed, so shutdown is never interrupted.
                var application = ApplicationSAP.GetInstance().SAPApp;
                ((SAPbouiCOM.IMenus)application.Menus).RemoveEx(CriadorDeMenus.MenuId);
                System.Windows.Forms.Application.Exit();
            }
            catch { }
        }

        /// <summary>
        /// Efetua conexão com o SAP no momento de iniciar o Add-On
        /// </summary>
        private static void app_OnStartConnection(object sender, ApplicationEventArgs e)
        {
            try
            {
                ConnectionParameter param = Application.GetInstance().GetParam();
                ApplicationSAP appsap = ApplicationSAP.GetInstance();
                Connection.Instance.ConnectionParameter = param;

                // The parameters must be assigned before Connect and before later reads of
                // Connection.Instance.
                Connection.Instance.Connect();
                // Estabelecemos a conexão com o SAP.

                SqlDialectFactory.CreateSqlScript(param.DbServerType);
                SqlDialectFactory.SetGenerator(param.DbServerType);

                _isHostedEnvironment = IsHostedEnviroment(appsap.CompanySbo);

                var userName = appsap.Company.UserName;
                // Single quotes in the user code are doubled before being put in the literal, e.g.
                // A'B becomes A''B. A null user name becomes an empty string.
                var userId = appsap.CompanySbo.SqlExecuteScalar<int>("Select USERID From OUSR Where USER_CODE = '" + (appsap.CompanySbo.UserName ?? string.Empty).Replace("'", "''") + "'");
                // Hosted: the add-on tables live in the company database itself. Otherwise they
                // live in the fixed DBInvOne database.
                var bancoDoAddon = _isHostedEnvironment ? appsap.Company.DatabaseName : ADDON_DB_NAME;

                AtribuirConfiguracaoDaConexao(bancoDoAddon);
                AtribuiEmpresaCorrente(appsap.CompanySbo);
                AtribuirUsuarioConectado(userId, userName);
                // The migration runner gets the IDbConnectionString bound a few lines above, so
                // AtribuirConfiguracaoDaConexao must run first.
                var migrationRunner = AppBpeModule.Instance.Resolve<BrineNiaBpeMigrationRunner>();
                migrationRunner.DbConnectionString = AppBpeModule.Instance.Resolve<IDbConnectionString>();
                migrationRunner.MigrateUpAll();

                var license = new LicenseAndPermissions();
                license.CheckLicense(bancoDoAddon);

            }
            catch (Exception)
            {

                // Rethrows unchanged, so a connection failure reaches the Nampula startup.
                throw;
            }
        }

        private static void AtribuirConfiguracaoDaConexao(string bancoDoAddon)
        {
            var param = Connection.Instance.ConnectionParameter;
            // The lambda runs on the first resolve only, because of the singleton scope. IsHana is
            // therefore read at that moment, while param and bancoDoAddon are captured now.
            AppBpeModule.Instance.Bind<IDbConnectionString>().ToMethod(c => new DbConnectionString
            {
                IsHana = Connection.Instance.IsHana,
                Server = param.Server,
                DbUser = param.DBUser,
                DbPassword = param.DBPassword,
                CompanyDb = param.CompanyDb,
                UserName = param.UserName,
                AmbienteCloud = param.IsHostedEnvironment,
                BancoDoAddon = bancoDoAddon
            }).InSingletonScope();
        }

        private static void AtribuiEmpresaCorrente(Company company)
        {
            var param = Connection.Instance.ConnectionParameter;
            AppBpeModule.Instance.Bind<IEmpresaDoSapConectada>().ToMethod(x => new EmpresaDoSapConectada(param.IsHostedEnvironment, Connection.Instance.IsHana)
            {
                CompanyDb = param.CompanyDb
            }).InSingletonScope();

            // Wraps the DI Company received at connection so screens can reach it as ICompany.
            AppBpeModule.Instance.Bind<ISboCompanyFromTelas>().ToMethod(c => new SboCompanyFromTelas(company)).InSingletonScope();
        }
        
        private static void AtribuirUsuarioConectado(int userId, string userName)
        {
            AppBpeModule.Instance.Bind<IUsuarioDoSapConectado>().ToMethod(c => new UsuarioDoSapConectado
            {
                UserId = userId,
                UserName = userName
            }).InSingletonScope();
        }

        /// <summary>
        /// Returns the first column of the first row converted with To&lt;TT&gt;, or default(TT)
        /// when there are no rows, e.g. 0 for int.
        /// </summary>
        public static TT SqlExecuteScalar<TT>(this Company sboCompany, string query)
        {
            var recordSet = sboCompany.GetBusinessObject(BoObjectTypes.BoRecordset) as Recordset;
            try
            {
                recordSet.DoQuery(query);
                return recordSet.EoF ? default(TT) : recordSet.Fields.Item(0).Value.To<TT>();
            }
            finally
            {
                // The COM recordset is released in finally, so it is freed even when DoQuery
                // throws.
                if (recordSet != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(recordSet);
            }
        }

        static bool IsHostedEnviroment(Company company)
        {
            try
            {
                // Hosted when at least one @IN_CCC row has U_IsHosted = 'Y'. Any query failure
                // counts as not hosted.
                return company.SqlExecuteScalar<int>("SELECT Count(1) FROM \"@IN_CCC\" WHERE \"U_IsHosted\" = 'Y'") > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void StartDbGaldeZa(ConnectionParameter param)
        {
            try
            {
                // Runs the database start with the version check off while a waiting status is
                // shown. Errors are displayed instead of rethrown.
                WaitingStatusHelper.WaintigFor(() =>
                {
                    var dbGaldeZa = new DBGaldeZa { NotCheckVersion = true };
                    dbGaldeZa.Start(param);
                }, "[GaldeZa] Realizando atualizações de banco de dados ...");
            }
            catch (Exception exception)
            {
                MessageExceptionForm.Show(exception);
            }
        }

        private static void StartDbInvOne(DBInvOne dbInvOne, ConnectionParameter param)
        {
            try
            {
                // Same pattern for the given DBInvOne instance, with errors shown through
                // ShowMessageError.
                WaitingStatusHelper.WaintigFor(() =>
                {
                     dbInvOne.NotCheckVersion = true;
                    dbInvOne.Start(param);
                }, "[BrineNia] Realizando atualizações de banco de dados ...");
            }
            catch (Exception exception)
            {
                ShowMessageError(exception);
            }
        }

        /// <summary>
        /// Método para criar os Menus do AddOn e abrir a tela Config nota fiscal.
        /// </summary>
        private static void app_OnStartCreateMenu(object sender, ApplicationEventArgs e)
        {
            // Resolved through the kernel extension on the sender. Menus are created before the
            // form handler is added and InvoiceForm is watched.
            var criadorDeMenus = sender.Resolve<ICriadorDeMenus>();
            criadorDeMenus.CreateMenus();
            criadorDeMenus.AddFormSystemHandler();
            FormSystemManager.Instance().AddFormWath(new InvoiceForm());
        }

        internal static User GetCurrentUser()
        {
            var user = B1Helper.GetUser(GetCurrentUserName(), GetCompanyDb());
            return user;
        }

        internal static string GetCompanyDb()
        {
            return Application.GetInstance().Company.DatabaseName;
        }

        internal static string GetCurrentUserName()
        {
            return Application.GetInstance().Company.UserName;
        }

        internal static void ShowMessageError(Exception exception)
        {
            // IMsgException is bound to MsgException in AppBpeModule.LoadGenerals.
            var msgException = Application.GetInstance().Resolve<IMsgException>();
            msgException.Show(exception);
        }

        internal static void SetTextStatus(Exception exception)
        {
            Application.GetInstance().SetTextOnStatusBar(exception.Message);
        }

        /// <summary>
        /// Sets pt-BR on the current thread and as the default for threads, so e.g. 1234.56 formats
        /// as 1.234,56.
        /// </summary>
        private static void SetCulture()
        {
            var br = CultureInfo.CreateSpecificCulture("pt-BR");
            System.Threading.Thread.CurrentThread.CurrentCulture = br;
            CultureInfo.DefaultThreadCurrentCulture = br;
            CultureInfo.DefaultThreadCurrentUICulture = br;
        }

        /// <summary>
        /// Holds the DI Company from connection time and returns it through the
        /// ISboCompanyFromTelas interface.
        /// </summary>
        internal class SboCompanyFromTelas : ISboCompanyFromTelas
        {
            private readonly Company _company;
            public SboCompanyFromTelas(Company company)
            {
                _company = company;
            }

            public ICompany Company
            {
                get { return _company; }
            }
        }
    }
}
