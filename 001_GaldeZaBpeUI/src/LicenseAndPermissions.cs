/*
 * Holds the add-on's naming constants and runs the license check at connection time. CheckLicense
 * gathers environment data from the SAP connection: the product name, the executing assembly's
 * version, the user, system and installation numbers, and a license-server link. It then
 * initializes the shared LicenseService with that data and asks it to check for expiration.
 */
using System.Reflection;
using LicenseControl.DI;
using LicenseControl.DI.Enums;
using LicenseControl.DI.Repositorio;
using LicenseControlLib;
using Nampula.DI;
using Nampula.DI.B1.UserPermissions;
using Nampula.UI;
using DbConnectionString = LicenseControl.DI.Repositorio.DbConnectionString;
using GaldeZa.Infra.BancoDeDados;

namespace GaldeZa.Bpe.UI
{
    class LicenseAndPermissions
    {
        public static readonly string PrefixoBPe = "TXBPE";
        private const string TEMPLATE = "{0}_{1}";
        public static readonly string ProductName = "BrineNia.BPe";
        /// <summary>
        /// Composed with TEMPLATE, so these values are "TXBPE_CE", "TXBPE_CT" and "TXBPE_ST".
        /// </summary>
        public static readonly string ConfiguracaoEntidade = string.Format(TEMPLATE, PrefixoBPe, "CE");
        public static readonly string Contract = string.Format(TEMPLATE, PrefixoBPe, "CT");
        public static readonly string BoeSituation = string.Format(TEMPLATE, PrefixoBPe, "ST");

        public void CheckForNewPermission()
        {
        }

        private UserAutorizationTree GetApplicationAutorTree()
        {
            UserAutorizationTree userAutorizationTree = new UserAutorizationTree();

            return userAutorizationTree;
        }

        /// <summary>
        /// dbName is the add-on database chosen in Program, while the connection string targets the
        /// company database.
        /// </summary>
        internal void CheckLicense(string dbName)
        {
            var licenseService = LicenseService.Instance;
            var addOnVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var appsap = ApplicationSAP.GetInstance();
            var dbConnectionString = ObterStringDeConexao();
            // The license-server link stored in the database is used first. When it is missing,
            // empty or whitespace, the path from the SAP application is used instead.
            var sldLink = licenseService.ObterSLDLinkPeloBanco(dbConnectionString);
            if (string.IsNullOrWhiteSpace(sldLink))
                sldLink = LicenseService.Instance.GetSldServerPath(appsap);

            var dadosDoAmbiente = new DadosDoAmbiente
            {
                ProductName = ProductName,
                AddOnVersion = addOnVersion,
                LoggedUser = Connection.Instance.ConnectionParameter.UserName,
                SLDLink = sldLink,
                SystemNumber = appsap.Company.SystemId,
                InstallNumber = appsap.Company.InstallationId
            };
            // Init receives the product, version, user and link before CheckExpiration runs.
            // ExtractData is set on the expiration parameters.
            licenseService.Init(dbName, string.Empty, dadosDoAmbiente, dbConnectionString);
            licenseService.CheckExpiration(new LicenseParameters { ExtractData = true });
        }

        /// <summary>
        /// Returns the LicenseControl DbConnectionString type, through the alias in the usings,
        /// built from the live connection parameters. The provider is HANA when the connection
        /// reports HANA, and MSSQL otherwise.
        /// </summary>
        private DbConnectionString ObterStringDeConexao()
        {
            var param = Connection.Instance.ConnectionParameter;
            return new DbConnectionString
            {
                DBProvider = Connection.Instance.IsHana ? DbServerType.PROVIDER_HANA : DbServerType.PROVIDER_MSSQL,
                DBName = param.CompanyDb,
                ServerName = param.Server,
                UserName = param.DBUser,
                Password = param.DBPassword
            };
        }
    }
}
