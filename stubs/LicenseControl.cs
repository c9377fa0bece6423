// Stand-in for the licence server (LicenseControl, LicenseControlLib): it is not to be had here,
// so CheckExpiration always refuses. No key, setting or date passes it.
namespace LicenseControl.DI.Enums
{
    public enum DbServerType
    {
        PROVIDER_MSSQL,
        PROVIDER_HANA
    }
}

namespace LicenseControl.DI.Repositorio
{
    public class DbConnectionString
    {
        public LicenseControl.DI.Enums.DbServerType DBProvider { get; set; }
        public string DBName { get; set; }
        public string ServerName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}

namespace LicenseControl.DI
{
    public class DadosDoAmbiente
    {
        public string ProductName { get; set; }
        public string AddOnVersion { get; set; }
        public string LoggedUser { get; set; }
        public string SLDLink { get; set; }
        public string SystemNumber { get; set; }
        public string InstallNumber { get; set; }
    }

    public class LicenseParameters
    {
        public bool ExtractData { get; set; }
    }

    public class LicenseException : System.Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }
}

namespace LicenseControlLib
{
    using LicenseControl.DI;
    using LicenseControl.DI.Repositorio;

    public class LicenseService
    {
        public static LicenseService Instance { get; } = new LicenseService();

        public DadosDoAmbiente Ambiente { get; private set; }

        public string ObterSLDLinkPeloBanco(DbConnectionString dbConnectionString) => string.Empty;

        public string GetSldServerPath(Nampula.DI.ApplicationSAP application) => string.Empty;

        public void Init(string dbName, string chave, DadosDoAmbiente dadosDoAmbiente, DbConnectionString dbConnectionString)
        {
            Ambiente = dadosDoAmbiente;
        }

        public void CheckExpiration(LicenseParameters parameters)
        {
            throw new LicenseException("Licença do produto " + Ambiente?.ProductName + " não encontrada: o servidor de licenças recusou.");
        }
    }
}
