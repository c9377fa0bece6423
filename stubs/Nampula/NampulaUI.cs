// Stand-in for Nampula's UI layer (Nampula.UI), the add-on framework: the add-on application and
// its start events, the system-form manager, and Windows Forms controls.
namespace Nampula.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Nampula.DI;
    using SAPbouiCOM;

    public enum eAppType
    {
        AnyCompany
    }

    public class ApplicationEventArgs : EventArgs
    {
    }

    public class Application
    {
        private static readonly Application Instancia = new Application();
        private bool _ligadoAoSap;
        private System.Windows.Forms.Form _mainForm;

        public static Application GetInstance() => Instancia;

        public event EventHandler<ApplicationEventArgs> OnStartConnection;
        public event EventHandler<ApplicationEventArgs> OnStartCreateMenu;
        public event EventHandler<ApplicationEventArgs> OnShutDown;

        public string Prefix { get; private set; }

        public SAPbouiCOM.Company Company => ApplicationSAP.GetInstance().Company;

        /// <summary>
        /// Joins SAP's application events, then runs the connection and menu events. An event that
        /// throws puts its message on the status bar and gives false.
        /// </summary>
        public bool StartApplication(string prefix, eAppType appType, object parametros)
        {
            Prefix = prefix;
            if (!_ligadoAoSap)
            {
                ApplicationSAP.GetInstance().SAPApp.AppEvent += tipo =>
                {
                    if (tipo == BoAppEventTypes.aet_ShutDown)
                        OnShutDown?.Invoke(this, new ApplicationEventArgs());
                };
                _ligadoAoSap = true;
            }

            try
            {
                OnStartConnection?.Invoke(this, new ApplicationEventArgs());
                OnStartCreateMenu?.Invoke(this, new ApplicationEventArgs());
                return true;
            }
            catch (Exception e)
            {
                SetTextOnStatusBar(e.Message);
                return false;
            }
        }

        /// <summary>
        /// The connection to the company the SAP client is logged into.
        /// </summary>
        public ConnectionParameter GetParam()
        {
            return new ConnectionParameter { Server = "localhost", CompanyDb = Company.DatabaseName, UserName = Company.UserName, DBUser = "sa", DbServerType = SAPbobsCOM.BoDataServerTypes.dst_MSSQL2019 };
        }

        public System.Windows.Forms.Form MainForm()
        {
            if (_mainForm == null || _mainForm.IsDisposed)
                _mainForm = new System.Windows.Forms.Form { Text = Prefix, ShowInTaskbar = false, WindowState = System.Windows.Forms.FormWindowState.Minimized };
            return _mainForm;
        }

        public void SetTextOnStatusBar(string texto)
        {
            ApplicationSAP.GetInstance().SAPApp.SetStatusBarMessage(texto);
        }
    }

    /// <summary>
    /// Watches one of SAP's own forms by its type.
    /// </summary>
    public abstract class SystemForm
    {
        public abstract string FormType { get; }

        public string FormUID { get; private set; }

        internal void Receber(string formUID, ItemEvent evento)
        {
            FormUID = formUID;
            OnItemEvent(evento);
        }

        protected virtual void OnItemEvent(ItemEvent evento)
        {
        }
    }

    public class FormSystemManager
    {
        private static readonly FormSystemManager Instancia = new FormSystemManager();

        public static FormSystemManager Instance() => Instancia;

        public List<SystemForm> Forms { get; } = new List<SystemForm>();

        public void AddFormWath(SystemForm form)
        {
            Forms.Add(form);
        }

        /// <summary>
        /// SAP's item events, handed to each watcher of the form's type.
        /// </summary>
        public void ItemEvent(string formUID, ref ItemEvent pVal, out bool bubbleEvent)
        {
            bubbleEvent = true;
            var tipo = pVal.FormTypeEx;
            foreach (var form in Forms.Where(f => f.FormType == tipo).ToList())
                form.Receber(formUID, pVal);
        }
    }

    public static class MessageExceptionForm
    {
        public static void Show(Exception exception)
        {
            ApplicationSAP.GetInstance().SAPApp.SetStatusBarMessage(exception.Message);
        }
    }

    public class Form : System.Windows.Forms.Form
    {
    }

    public class EditText : System.Windows.Forms.TextBox
    {
    }

    /// <summary>
    /// A text field with a button beside it that opens a list.
    /// </summary>
    public class EditTextButton : System.Windows.Forms.TextBox
    {
        public event EventHandler ButtonClick;

        public EditTextButton()
        {
            var botao = new System.Windows.Forms.Button { Text = "...", Dock = System.Windows.Forms.DockStyle.Right, Width = 20 };
            botao.Click += (s, e) => ButtonClick?.Invoke(this, e);
            Controls.Add(botao);
        }
    }

    public class ComboBoxSimple : System.Windows.Forms.ComboBox
    {
        public ComboBoxSimple()
        {
            DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        }
    }
}

namespace Nampula.UI.Helpers
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.XtraGrid.Columns;
    using Nampula.DI;

    public static class WaitingStatusHelper
    {
        public static void WaintigFor(Action acao, string mensagem)
        {
            Nampula.UI.Application.GetInstance().SetTextOnStatusBar(mensagem);
            acao();
        }
    }

    public class ChooseFromListEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Looks a code up in the query's table and fills the name: on each change of the code field,
    /// or from the list opened by the name field's button.
    /// </summary>
    public class ChooseFromListHelper
    {
        private readonly string _campoCodigo;
        private readonly string _campoNome;
        private readonly string _titulo;
        private readonly Action<string, string> _preencher;

        public ChooseFromListHelper(EditText paraCodigo, EditTextButton paraNome, TableQuery query, string campoCodigo, string campoNome, string titulo)
            : this(query, campoCodigo, campoNome, titulo, (codigo, nome) => paraNome.Text = nome)
        {
            paraCodigo.TextChanged += (s, e) => TryGetRecord(paraCodigo.Text);
            paraNome.ButtonClick += (s, e) =>
            {
                var escolhido = ShowList();
                if (escolhido != null)
                    paraCodigo.Text = escolhido;
            };
        }

        public ChooseFromListHelper(GridColumn paraCodigo, GridColumn paraNome, TableQuery query, string campoCodigo, string campoNome, string titulo)
            : this(query, campoCodigo, campoNome, titulo, (codigo, nome) =>
            {
                paraCodigo.Value = codigo;
                paraNome.Value = nome;
            })
        {
        }

        private ChooseFromListHelper(TableQuery query, string campoCodigo, string campoNome, string titulo, Action<string, string> preencher)
        {
            Query = query;
            _campoCodigo = campoCodigo;
            _campoNome = campoNome;
            _titulo = titulo;
            _preencher = preencher;
        }

        public TableQuery Query { get; }

        public event EventHandler<ChooseFromListEventArgs> BeforeTryGetRecord;

        /// <summary>
        /// Fills code and name from the record of the code; a code not found clears the name.
        /// </summary>
        public bool TryGetRecord(string codigo)
        {
            BeforeTryGetRecord?.Invoke(this, new ChooseFromListEventArgs());
            var linhas = Query.Execute(new QueryParam(Query.Table.Collumns[_campoCodigo], codigo)).Rows;
            _preencher(codigo, linhas.Count == 0 ? string.Empty : linhas[0][_campoNome].ToString());
            return linhas.Count > 0;
        }

        /// <summary>
        /// The list dialog: every record of the query; gives the chosen code, or null.
        /// </summary>
        public string ShowList()
        {
            BeforeTryGetRecord?.Invoke(this, new ChooseFromListEventArgs());
            var registros = Query.Execute().Rows.Cast<DataRow>().Select(r => r[_campoCodigo] + " - " + r[_campoNome]).ToArray();
            using (var dialogo = new System.Windows.Forms.Form { Text = _titulo, StartPosition = FormStartPosition.CenterParent })
            {
                var lista = new ListBox { Dock = DockStyle.Fill };
                lista.Items.AddRange(registros);
                lista.DoubleClick += (s, e) => dialogo.DialogResult = DialogResult.OK;
                dialogo.Controls.Add(lista);
                return dialogo.ShowDialog() == DialogResult.OK && lista.SelectedItem != null
                    ? lista.SelectedItem.ToString().Split(new[] { " - " }, StringSplitOptions.None)[0]
                    : null;
            }
        }
    }
}
