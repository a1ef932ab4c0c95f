using System.Data;
using System.Data.OracleClient;
using Xunit;

// RunCard keeps one connection and one WinForms picker per instance; tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoRunCard.Tests
{
    /// <summary>
    /// Puts in and reads back the rows a test needs, through the client and account RunCard uses;
    /// values are bound to :p0, :p1, ... in order.
    /// </summary>
    internal static class Db
    {
        private const string ConnectionString = "Data Source=EZSHOPFLOOR;User=<user>;Password=<password>";

        public static void Execute(string sql, params object[] values)
        {
            OracleConnection connection = new OracleConnection(ConnectionString);
            connection.Open();
            try
            {
                Command(connection, sql, values).ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }
        }

        public static DataTable Query(string sql, params object[] values)
        {
            DataTable table = new DataTable();
            OracleConnection connection = new OracleConnection(ConnectionString);
            connection.Open();
            try
            {
                new OracleDataAdapter(Command(connection, sql, values)).Fill(table);
            }
            finally
            {
                connection.Close();
            }
            return table;
        }

        /// <summary>
        /// A station of a line: this DLL version registered for the line and site, and the site's row.
        /// </summary>
        public static void Station(string line, int wsId, string siteName, int route, string routeCode)
        {
            Execute("INSERT INTO JJ_PROGRAM_VERSIONCONTROL (program_name, version) VALUES (:p0, :p1)", "AutoRunCard", "2014111701");
            Execute("INSERT INTO JJ_PROGRAM_VERSIONCONTROL (program_name, version, description) VALUES (:p0, :p1, :p2)", "AutoApi", "2014111701", line + "," + wsId);
            Execute("INSERT INTO SH_SITE_VIEW (ws_id, site_name, subline_name, iroute_code, route_code) VALUES (:p0, :p1, :p2, :p3, :p4)", wsId, siteName, line, route, routeCode);
        }

        private static OracleCommand Command(OracleConnection connection, string sql, object[] values)
        {
            OracleCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.Add(new OracleParameter("p" + i, values[i]));
            return command;
        }
    }
}
