/*
 * Sets up selection helpers for city and state fields on forms and grids. A city picker is built
 * from the County table of the current company database, with a state filter in its query. The
 * DefinirOEstado and DefinirAEmpresa chain calls return the same helper and hook
 * BeforeTryGetRecord. Just before each lookup, the state value and the database name are read from
 * delegates, so the search follows the current screen selection. The state combo helpers fill a
 * ComboBoxSimple from the registered ITodosOsEstadosDoSap and read the chosen EstadoDoSap back.
 */
using Nampula.DI;
using Nampula.DI.B1.Counties;
using Nampula.DI.B1.States;
using Nampula.UI;
using Nampula.UI.Helpers;
using System;
using System.Linq;
using DevExpress.XtraGrid.Columns;
using GaldeZa.Dominio.Sbo.Empresas;
using GaldeZa.Dominio.Sbo.Localizacoes;
using GaldeZa.Forms.Telas;


namespace GaldeZa.Bpe.UI
{
    public static class ExtencoesDeLocalizacao
    {
        /// <summary>
        /// Disponibiliza as cidades.
        /// <para> * Código Ibge e Nome</para>
        /// A busca é pré-filtrada pelo Estado.
        /// </summary>
        public static ChooseFromListHelper DefinirComoEscolhasDeMunicipios(this EditText paraCodigo, EditTextButton paraNome)
        {
            var municipios = new County(Program.GetCompanyDb());
            var tableQuery = new TableQuery(municipios, false);
            // The state filter starts with a placeholder value that the handler attached by
            // DefinirOEstado replaces before each search.
            tableQuery.Where.Add(new QueryParam(municipios.Collumns[County.FieldsName.State], ""));

            return new ChooseFromListHelper(paraCodigo, paraNome, tableQuery, County.FieldsName.IbgeCode, County.FieldsName.Name, "Municipios");
        }

        /// <summary>
        /// Disponibiliza as cidades.
        /// <para> * Código Ibge e Nome</para>
        /// A busca é pré-filtrada pelo Estado.
        /// </summary>
        public static ChooseFromListHelper DefinirComoEscolhasDeMunicipios(this GridColumn paraCodigo, GridColumn paraNome)
        {
            // Same query as the EditText overload, but bound to two grid columns for the code and
            // the name.
            var municipios = new County(Program.GetCompanyDb());
            var tableQuery = new TableQuery(municipios, false);
            tableQuery.Where.Add(new QueryParam(municipios.Collumns[County.FieldsName.State], ""));

            return new ChooseFromListHelper(paraCodigo, paraNome, tableQuery, County.FieldsName.IbgeCode, County.FieldsName.Name, "Municipios");
        }

        /// <summary>
        /// The delegate is called at lookup time rather than once here, so a change of state on the
        /// screen after setup still reaches the filter.
        /// </summary>
        public static ChooseFromListHelper DefinirOEstado(this ChooseFromListHelper chooseDeMunicipios, Func<string> obterEstado)
        {
            void DefinirCidadeNoContextoLocalizacao(object sender, ChooseFromListEventArgs args)
            {
                var chooseFromListHelper = sender as ChooseFromListHelper;
                var siglaDoEstado = obterEstado();

                // Finds the filter by field name. A helper whose query has no state filter is left
                // unchanged.
                var estado = chooseFromListHelper?.Query.Where.FirstOrDefault(c => c.FieldName == County.FieldsName.State);
                if (estado != null)
                    estado.Value1 = siglaDoEstado;
            }

            chooseDeMunicipios.BeforeTryGetRecord += DefinirCidadeNoContextoLocalizacao;

            return chooseDeMunicipios;
        }

        /// <summary>
        /// The helper's query is switched to the company database returned by the delegate before
        /// each lookup. The delegate's result is dereferenced, so it must not return null.
        /// </summary>
        public static ChooseFromListHelper DefinirAEmpresa(this ChooseFromListHelper chooseDeMunicipios, Func<IEmpresaDoSap> obterEmpresa)
        {
            void DefinirCidadeNoContextoLocalizacao(object sender, ChooseFromListEventArgs args)
            {
                var chooseFromListHelper = sender as ChooseFromListHelper;
                var empresaDoSap = obterEmpresa();

                if (chooseFromListHelper != null)
                    chooseFromListHelper.Query.DbName = empresaDoSap.CompanyDb;
            }

            chooseDeMunicipios.BeforeTryGetRecord += DefinirCidadeNoContextoLocalizacao;

            return chooseDeMunicipios;
        }

        /// <summary>
        /// Popula os estados o  padrão do SAP - Nome e Código
        /// </summary>
        public static void PreencherComboDeEstados(this ComboBoxSimple comoDeEstados, Func<EstadoDoSap, object> paraCodigo = null)
        {
            // Display text joins code and name, e.g. Code "SP" and Name "São Paulo" show as "SP -
            // São Paulo".
            string ExibirNomeECodigo(EstadoDoSap e) => e.Code + " - " + e.Name;
            
            var todosOsEstados = comoDeEstados.Resolve<ITodosOsEstadosDoSap>().ObterEstadosDoBrasil();
            // The stored value is the result of paraCodigo when it is given and not null, and
            // otherwise the state Code.
            comoDeEstados.PreencherComboCom(todosOsEstados, c => paraCodigo?.Invoke(c) ?? c.Code, ExibirNomeECodigo);
        }

        /// <summary>
        /// Returns an empty string when the selected item is not an
        /// ItemComboBoxComFuncao&lt;EstadoDoSap&gt;, including when nothing is selected.
        /// </summary>
        public static string ObterSilgaDoEstado(this ComboBoxSimple comoDeEstados)
        {
            if (comoDeEstados.SelectedItem is ItemComboBoxComFuncao<EstadoDoSap> estado)
                return estado.Item.Code;

            return string.Empty;
        }

        public static EstadoDoSap ObterEstadoSelecionado(this ComboBoxSimple comoDeEstados)
        {
            // Gives null in the same cases where ObterSilgaDoEstado gives an empty string.
            return (comoDeEstados.SelectedItem as ItemComboBoxComFuncao<EstadoDoSap>)?.Item;
        }
    }
}
