// Part of the SAP Business One stand-in: the SAP server's database, one SQLite database in memory
// opened and filled at the first connection from empresas.sql, each company an attached schema.
namespace SAPbobsCOM
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using Mono.Data.Sqlite;

    internal static class BancoDoServidor
    {
        private static readonly object Trava = new object();
        private static SqliteConnection _conexao;
        private static string _empresaDasViews;

        /// <summary>
        /// Runs the query with its parameters; names without a schema read the given company.
        /// </summary>
        public static DataTable Consultar(string empresa, string sql, IDictionary<string, object> parametros = null)
        {
            lock (Trava)
            {
                Abrir();
                if (empresa != null && empresa != _empresaDasViews)
                    ApontarPara(empresa);

                using (var comando = new SqliteCommand(sql, _conexao))
                {
                    foreach (var parametro in parametros ?? new Dictionary<string, object>())
                        comando.Parameters.AddWithValue(parametro.Key, parametro.Value);

                    var tabela = new DataTable();
                    using (var leitor = comando.ExecuteReader())
                        tabela.Load(leitor);
                    return tabela;
                }
            }
        }

        public static bool ExisteEmpresa(string empresa)
        {
            return Consultar(null, "PRAGMA database_list").Rows.Cast<DataRow>().Any(r => string.Equals(r["name"].ToString(), empresa, StringComparison.OrdinalIgnoreCase));
        }

        private static void Abrir()
        {
            if (_conexao != null)
                return;

            var arquivo = Path.Combine(Path.GetDirectoryName(new Uri(typeof(BancoDoServidor).Assembly.CodeBase).LocalPath), "empresas.sql");
            var conexao = new SqliteConnection("Data Source=:memory:");
            conexao.Open();
            using (var comando = new SqliteCommand(File.ReadAllText(arquivo), conexao))
                comando.ExecuteNonQuery();
            _conexao = conexao;
        }

        /// <summary>
        /// Temporary views, searched before any schema, make each table of the company readable by
        /// its plain name.
        /// </summary>
        private static void ApontarPara(string empresa)
        {
            var tabelas = new List<string>();
            using (var comando = new SqliteCommand("SELECT name FROM \"" + empresa + "\".sqlite_master WHERE type = 'table'", _conexao))
            using (var leitor = comando.ExecuteReader())
                while (leitor.Read())
                    tabelas.Add(leitor.GetString(0));

            foreach (var tabela in tabelas)
            {
                using (var comando = new SqliteCommand("DROP VIEW IF EXISTS temp.\"" + tabela + "\"; CREATE TEMP VIEW \"" + tabela + "\" AS SELECT * FROM \"" + empresa + "\".\"" + tabela + "\"", _conexao))
                    comando.ExecuteNonQuery();
            }

            _empresaDasViews = empresa;
        }
    }
}
