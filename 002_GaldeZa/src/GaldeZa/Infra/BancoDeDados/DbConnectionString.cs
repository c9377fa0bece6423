namespace GaldeZa.Infra.BancoDeDados
{
    public interface IDbConnectionString
    {
        bool IsHana { get; }
        string Server { get; }
        string DbUser { get; }
        string DbPassword { get; }
        string CompanyDb { get; }
        string UserName { get; }
        bool AmbienteCloud { get; }
        string BancoDoAddon { get; }
    }

    /// <summary>
    /// The connection of the add-on's database: the SAP company's server and the add-on database.
    /// </summary>
    public class DbConnectionString : IDbConnectionString
    {
        public bool IsHana { get; set; }
        public string Server { get; set; }
        public string DbUser { get; set; }
        public string DbPassword { get; set; }
        public string CompanyDb { get; set; }
        public string UserName { get; set; }
        public bool AmbienteCloud { get; set; }
        public string BancoDoAddon { get; set; }
    }
}

namespace GaldeZa.Infra.Migracoes.Bpe
{
    using GaldeZa.Infra.BancoDeDados;

    /// <summary>
    /// Brings the add-on's database up to date; the add-on defines no migration yet, so there is
    /// nothing to run.
    /// </summary>
    public class BrineNiaBpeMigrationRunner
    {
        public IDbConnectionString DbConnectionString { get; set; }

        public void MigrateUpAll()
        {
        }
    }
}

namespace GaldeZa.DI
{
    /// <summary>
    /// The add-on's own database.
    /// </summary>
    public class DBGaldeZa : Nampula.DI.DataBaseAdapter
    {
    }
}
