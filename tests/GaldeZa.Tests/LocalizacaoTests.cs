/*
 * Checks municipality lookups on text boxes and grid columns, and the Brazilian state combo.
 * Lookups receive the state, and optionally the company, through delegates; the combo lists each
 * state with its code and name.
 */
using System.Linq;
using DevExpress.XtraGrid.Columns;
using GaldeZa.Bpe.UI;
using GaldeZa.Dominio.Sbo.Empresas;
using GaldeZa.Dominio.Sbo.Localizacoes;
using GaldeZa.Forms.Telas;
using Nampula.UI;
using Xunit;

namespace GaldeZa.Tests
{
    public class LocalizacaoTests
    {
        public LocalizacaoTests()
        {
            // xUnit builds a new instance for each test, so each test first forces Apoio's static
            // setup and the SAP connection.
            Assert.NotNull(Apoio.Kernel);
        }

        [Fact]
        public void EscolhaDeMunicipios_PreencheONomeDoEstadoLidoNaBusca()
        {
            var estado = "RS";
            using (var codigo = new EditText())
            using (var nome = new EditTextButton())
            {
                // The state delegate is read at lookup time: estado changes to SP after binding,
                // and the São Paulo code still resolves.
                codigo.DefinirComoEscolhasDeMunicipios(nome).DefinirOEstado(() => estado);
                estado = "SP";

                codigo.Text = "3550308";
                Assert.Equal("São Paulo", nome.Text);

                codigo.Text = "4314902";
                // A code outside the chosen state clears the name field.
                Assert.Equal(string.Empty, nome.Text);
            }
        }

        [Fact]
        public void EscolhaDeMunicipios_NaEmpresaDefinidaENasColunasDaGrade()
        {
            using (var codigo = new EditText())
            using (var nome = new EditTextButton())
            {
                // The lookup runs in the company that the delegate returns.
                codigo.DefinirComoEscolhasDeMunicipios(nome).DefinirOEstado(() => "SP").DefinirAEmpresa(() => new EmpresaDoSapConectada(false, false) { CompanyDb = "SBOFILIAL" });

                codigo.Text = "3552205";
                Assert.Equal("Sorocaba", nome.Text);
            }

            var colunaDoCodigo = new GridColumn();
            var colunaDoNome = new GridColumn();
            var escolha = colunaDoCodigo.DefinirComoEscolhasDeMunicipios(colunaDoNome).DefinirOEstado(() => "SP");

            // For grid columns, TryGetRecord fills the name column and returns false for a code
            // outside the state.
            Assert.True(escolha.TryGetRecord("3509502"));
            Assert.Equal("Campinas", colunaDoNome.Value);
            Assert.False(escolha.TryGetRecord("3304557"));
        }

        [Fact]
        public void ComboDeEstados_SoDoBrasilComSiglaENome()
        {
            using (var estados = new ComboBoxSimple())
            using (var porNome = new ComboBoxSimple())
            {
                estados.PreencherComboDeEstados();
                porNome.PreencherComboDeEstados(e => e.Name);
                var itens = estados.Items.Cast<ItemComboBoxComFuncao<EstadoDoSap>>().ToList();

                // The combo holds twenty-seven states and leaves out the FL entry; with no
                // selection it yields an empty code and a null state.
                Assert.Equal(27, itens.Count);
                Assert.DoesNotContain(itens, i => i.Item.Code == "FL");
                Assert.Equal(string.Empty, estados.ObterSilgaDoEstado());
                Assert.Null(estados.ObterEstadoSelecionado());

                estados.SelectedIndex = itens.FindIndex(i => i.Texto == "SP - São Paulo");

                Assert.Equal("SP", estados.ObterSilgaDoEstado());
                Assert.Equal("São Paulo", estados.ObterEstadoSelecionado().Name);
                Assert.Equal("SP", itens[estados.SelectedIndex].Valor);
                // Both combos list the states in the same order, so one index works for both; the
                // selector makes the item's value the state name.
                Assert.Equal("São Paulo", ((ItemComboBoxComFuncao<EstadoDoSap>)porNome.Items[estados.SelectedIndex]).Valor);
            }
        }
    }
}
