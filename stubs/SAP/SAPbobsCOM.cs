// Stand-in for SAPbobsCOM, SAP Business One's DI API (the host program): a company connection
// and recordsets, handed out as COM objects, that run their SQL on the SAP server's database
// (BancoDoServidor).
namespace SAPbobsCOM
{
    using System;
    using System.Data;
    using System.Runtime.InteropServices;

    public enum BoObjectTypes
    {
        BoRecordset = 300
    }

    public enum BoDataServerTypes
    {
        dst_MSSQL2019 = 15,
        dst_HANADB = 9
    }

    public static class Environment
    {
    }

    public interface ICompany
    {
        string CompanyDB { get; }
        string UserName { get; }
        object GetBusinessObject(BoObjectTypes tipo);
        DateTime GetDBServerDate();
    }

    public class Company : ICompany
    {
        public string Server { get; set; }
        public string CompanyDB { get; set; }
        public string UserName { get; set; }
        public string DbUserName { get; set; }
        public string DbPassword { get; set; }
        public BoDataServerTypes DbServerType { get; set; }
        public bool Connected { get; private set; }

        /// <summary>
        /// 0 when the company exists on the server, as the DI API does.
        /// </summary>
        public int Connect()
        {
            Connected = BancoDoServidor.ExisteEmpresa(CompanyDB);
            return Connected ? 0 : -1;
        }

        /// <summary>
        /// A COM object, as the DI API hands out: Mono's wrapper over its own callable wrapper of
        /// the managed recordset, so Marshal.ReleaseComObject accepts it.
        /// </summary>
        public object GetBusinessObject(BoObjectTypes tipo)
        {
            var ponteiro = Marshal.GetIUnknownForObject(new RecordsetDoServidor(this));
            try
            {
                return Marshal.GetTypedObjectForIUnknown(ponteiro, typeof(RecordsetClass));
            }
            finally
            {
                Marshal.Release(ponteiro);
            }
        }

        /// <summary>
        /// The SAP server's clock.
        /// </summary>
        public DateTime GetDBServerDate()
        {
            return DateTime.Now;
        }
    }

    [ComImport, Guid("66EDACB1-E558-49D2-B1BD-A6A81E718E21"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Recordset
    {
        bool EoF { get; }

        Fields Fields { get; }

        void DoQuery(string sql);
    }

    [ComImport, Guid("65D79856-7E1F-4C81-A85C-C122BD6C75DF")]
    public class RecordsetClass
    {
    }

    internal class RecordsetDoServidor : Recordset
    {
        private readonly Company _company;
        private DataTable _dados = new DataTable();
        private int _linha;

        internal RecordsetDoServidor(Company company)
        {
            _company = company;
        }

        public bool EoF => _linha >= _dados.Rows.Count;

        public Fields Fields => new Fields(_dados.Rows[_linha]);

        public void DoQuery(string sql)
        {
            _dados = BancoDoServidor.Consultar(_company.CompanyDB, sql);
            _linha = 0;
        }
    }

    public class Fields
    {
        private readonly DataRow _linha;

        internal Fields(DataRow linha)
        {
            _linha = linha;
        }

        public Field Item(object indice)
        {
            return new Field(indice is int posicao ? _linha[posicao] : _linha[indice.ToString()]);
        }
    }

    public class Field
    {
        internal Field(object valor)
        {
            Value = valor;
        }

        public object Value { get; }
    }
}
