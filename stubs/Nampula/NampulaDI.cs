// Stand-in for Nampula's data layer (Nampula.DI), the add-on framework: the connection to the SAP
// company, the SQL dialect, database adapters, and tables read through the SAP stand-in's
// database with values as parameters.
namespace Nampula.DI
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using SAPbobsCOM;

    public class ConnectionParameter
    {
        public string Server { get; set; }
        public string CompanyDb { get; set; }
        public string UserName { get; set; }
        public string DBUser { get; set; }
        public string DBPassword { get; set; }
        public bool IsHostedEnvironment { get; set; }
        public BoDataServerTypes DbServerType { get; set; }
    }

    public class Connection
    {
        public static Connection Instance { get; } = new Connection();

        public ConnectionParameter ConnectionParameter { get; set; }

        public bool IsHana => ConnectionParameter?.DbServerType == BoDataServerTypes.dst_HANADB;

        /// <summary>
        /// Connects the DI API to the company of the parameters and hands it to ApplicationSAP.
        /// </summary>
        public void Connect()
        {
            var param = ConnectionParameter;
            var company = new Company { Server = param.Server, CompanyDB = param.CompanyDb, UserName = param.UserName, DbUserName = param.DBUser, DbPassword = param.DBPassword, DbServerType = param.DbServerType };
            if (company.Connect() != 0)
                throw new InvalidOperationException("Não foi possível conectar à empresa " + param.CompanyDb + ".");

            ApplicationSAP.GetInstance().CompanySbo = company;
        }
    }

    public class ApplicationSAP
    {
        private static readonly ApplicationSAP Instancia = new ApplicationSAP();

        public static ApplicationSAP GetInstance() => Instancia;

        /// <summary>
        /// The running SAP client.
        /// </summary>
        public SAPbouiCOM.Application SAPApp { get; } = new SAPbouiCOM.Application();

        public SAPbouiCOM.Company Company => SAPApp.Company;

        public Company CompanySbo { get; internal set; }
    }

    /// <summary>
    /// An add-on database: Start keeps the connection it is started with.
    /// </summary>
    public class DataBaseAdapter
    {
        public bool NotCheckVersion { get; set; }

        public ConnectionParameter Parameter { get; private set; }

        public virtual void Start(ConnectionParameter param)
        {
            Parameter = param;
        }
    }

    public class Column
    {
        public Column(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class TableAdapter
    {
        protected TableAdapter(string dbName, string tableName, params string[] columns)
        {
            DbName = dbName;
            TableName = tableName;
            Collumns = columns.ToDictionary(c => c, c => new Column(c));
        }

        public string DbName { get; }
        public string TableName { get; }
        public IReadOnlyDictionary<string, Column> Collumns { get; }
    }

    public class QueryParam
    {
        public QueryParam(Column column, object value1)
        {
            FieldName = column.Name;
            Value1 = value1;
        }

        public string FieldName { get; }
        public object Value1 { get; set; }
    }

    public class TableQuery
    {
        public TableQuery(TableAdapter table, bool distinct)
        {
            Table = table;
            Distinct = distinct;
            DbName = table.DbName;
        }

        public TableAdapter Table { get; }
        public bool Distinct { get; }
        public string DbName { get; set; }
        public List<QueryParam> Where { get; } = new List<QueryParam>();

        /// <summary>
        /// The table's rows in DbName matching every parameter of Where and the extra ones.
        /// </summary>
        public DataTable Execute(params QueryParam[] extra)
        {
            var filtros = Where.Concat(extra).ToList();
            var condicoes = filtros.Select((f, i) => "\"" + f.FieldName + "\" = @p" + i);
            var sql = "SELECT " + (Distinct ? "DISTINCT " : "") + "* FROM \"" + DbName + "\".\"" + Table.TableName + "\""
                + (filtros.Count == 0 ? "" : " WHERE " + string.Join(" AND ", condicoes));
            return BancoDoServidor.Consultar(null, sql, filtros.Select((f, i) => new { f, i }).ToDictionary(x => "@p" + x.i, x => x.f.Value1 ?? DBNull.Value));
        }
    }
}

namespace Nampula.DI.SqlDialects
{
    using SAPbobsCOM;

    public static class SqlDialectFactory
    {
        public static BoDataServerTypes? Script { get; private set; }
        public static BoDataServerTypes? Generator { get; private set; }

        public static void CreateSqlScript(BoDataServerTypes tipo) => Script = tipo;

        public static void SetGenerator(BoDataServerTypes tipo) => Generator = tipo;
    }
}

namespace Nampula.DI.B1.Counties
{
    public class County : TableAdapter
    {
        public County(string dbName) : base(dbName, "OCNT", FieldsName.Code, FieldsName.Name, FieldsName.State, FieldsName.Country, FieldsName.IbgeCode)
        {
        }

        public static class FieldsName
        {
            public const string Code = "Code";
            public const string Name = "Name";
            public const string State = "State";
            public const string Country = "Country";
            public const string IbgeCode = "IbgeCode";
        }
    }
}

namespace Nampula.DI.B1.States
{
    public class State : TableAdapter
    {
        public State(string dbName) : base(dbName, "OCST", FieldsName.Code, FieldsName.Country, FieldsName.Name)
        {
        }

        public static class FieldsName
        {
            public const string Code = "Code";
            public const string Country = "Country";
            public const string Name = "Name";
        }
    }
}

namespace Nampula.DI.B1.Users
{
    public class User
    {
        public int UserId { get; set; }
        public string UserCode { get; set; }
        public string Name { get; set; }
    }
}

namespace Nampula.DI.B1.Helpers
{
    using System;
    using System.Collections.Generic;
    using Nampula.DI.B1.Users;
    using SAPbobsCOM;

    public static class B1Helper
    {
        public static User GetUser(string userName, string companyDb)
        {
            var linhas = BancoDoServidor.Consultar(null, "SELECT USERID, USER_CODE, U_NAME FROM \"" + companyDb + "\".OUSR WHERE USER_CODE = @usuario",
                new Dictionary<string, object> { { "@usuario", userName } }).Rows;
            return linhas.Count == 0 ? null : new User { UserId = Convert.ToInt32(linhas[0][0]), UserCode = (string)linhas[0][1], Name = (string)linhas[0][2] };
        }
    }
}

namespace Nampula.DI.B1.UserPermissions
{
    public class UserAutorizationTree
    {
    }
}

namespace Nampula.DI.B1.BusinessPartners
{
    public class BusinessPartner
    {
    }
}
