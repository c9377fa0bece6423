/*
 * These are the BP-e infrastructure bindings and the two services they bind: the server clock and
 * the list of Brazilian states. Both services take their SAP context through the constructor.
 * Ninject must therefore also resolve ISboCompanyFromTelas and IEmpresaDoSapConectada, which this
 * module does not bind.
 */
namespace GaldeZa.Infra.Bpe
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using GaldeZa.Dominio.Contexto;
    using GaldeZa.Dominio.Sbo;
    using GaldeZa.Dominio.Sbo.Empresas;
    using GaldeZa.Dominio.Sbo.Localizacoes;
    using Nampula.DI;
    using Nampula.DI.B1.States;
    using Ninject.Modules;

    public class ModuloPadraoInfraBpe : NinjectModule
    {
        public override void Load()
        {
            Bind<IDataDoServidor>().To<DataDoServidor>();
            Bind<ITodosOsEstadosDoSap>().To<TodosOsEstadosDoSap>();
        }
    }

    /// <summary>
    /// The SAP server's clock, through the connected company.
    /// </summary>
    public class DataDoServidor : IDataDoServidor
    {
        private readonly ISboCompanyFromTelas _sbo;

        public DataDoServidor(ISboCompanyFromTelas sbo)
        {
            _sbo = sbo;
        }

        public DateTime DataAgora()
        {
            // Asks the database server through the DI API rather than the local machine, so the
            // date follows the server's clock.
            return _sbo.Company.GetDBServerDate();
        }
    }

    /// <summary>
    /// The states (OCST) of the connected company whose country is Brazil.
    /// </summary>
    public class TodosOsEstadosDoSap : ITodosOsEstadosDoSap
    {
        private readonly IEmpresaDoSapConectada _empresa;

        public TodosOsEstadosDoSap(IEmpresaDoSapConectada empresa)
        {
            _empresa = empresa;
        }

        public IEnumerable<EstadoDoSap> ObterEstadosDoBrasil()
        {
            // Reads the OCST table of the database named by CompanyDb at call time, without
            // DISTINCT, keeping only rows whose Country is "BR".
            var estados = new State(_empresa.CompanyDb);
            var query = new TableQuery(estados, false);
            query.Where.Add(new QueryParam(estados.Collumns[State.FieldsName.Country], "BR"));

            // ToList runs the query once, here. A DBNull Code or Name would fail the string cast.
            return query.Execute().Rows.Cast<DataRow>()
                .Select(e => new EstadoDoSap { Code = (string)e[State.FieldsName.Code], Name = (string)e[State.FieldsName.Name] })
                .ToList();
        }
    }
}
