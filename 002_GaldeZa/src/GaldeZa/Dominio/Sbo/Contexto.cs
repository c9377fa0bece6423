namespace GaldeZa.Dominio.Sbo.Empresas
{
    public interface IEmpresaDoSap
    {
        string CompanyDb { get; }
    }

    public interface IEmpresaDoSapConectada : IEmpresaDoSap
    {
        bool AmbienteHospedado { get; }
        bool IsHana { get; }
    }

    /// <summary>
    /// The SAP company the add-on is connected to.
    /// </summary>
    public class EmpresaDoSapConectada : IEmpresaDoSapConectada
    {
        /// <summary>
        /// Both flags are fixed at construction. Only CompanyDb can still be changed afterwards.
        /// </summary>
        public EmpresaDoSapConectada(bool ambienteHospedado, bool isHana)
        {
            AmbienteHospedado = ambienteHospedado;
            IsHana = isHana;
        }

        public string CompanyDb { get; set; }
        public bool AmbienteHospedado { get; }
        public bool IsHana { get; }
    }
}

namespace GaldeZa.Dominio.Sbo.Localizacoes
{
    using System.Collections.Generic;

    public class EstadoDoSap
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public interface ITodosOsEstadosDoSap
    {
        IEnumerable<EstadoDoSap> ObterEstadosDoBrasil();
    }
}

namespace GaldeZa.Dominio.Contexto
{
    using SAPbobsCOM;

    public interface IUsuarioDoSapConectado
    {
        int UserId { get; }
        string UserName { get; }
    }

    public class UsuarioDoSapConectado : IUsuarioDoSapConectado
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// The connected SAP company, as the screens receive it.
    /// </summary>
    public interface ISboCompanyFromTelas
    {
        ICompany Company { get; }
    }
}
