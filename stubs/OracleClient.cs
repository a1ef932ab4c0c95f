// Stand-in for System.Data.OracleClient, which needs Oracle's native client: the members RunCard
// uses, handing on to MySqlConnector against the MariaDB server that stubs/start-db.sh runs in
// Oracle mode in place of the shop-floor Oracle server.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.OracleClient
{
    public enum OracleType
    {
        VarChar
    }

    public sealed class OracleException : DbException
    {
        internal OracleException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public sealed class OracleConnection
    {
        internal readonly MySqlConnection Inner;

        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder();
            given.ConnectionString = connectionString;
            // The Data Source alias is resolved as tnsnames.ora would: TNS_<alias> gives host:port,
            // this machine when unset; the alias names the database.
            string alias = (string)given["Data Source"];
            string[] address = (Environment.GetEnvironmentVariable("TNS_" + alias) ?? "127.0.0.1:3306").Split(':');
            MySqlConnectionStringBuilder target = new MySqlConnectionStringBuilder();
            target.Server = address[0];
            target.Port = uint.Parse(address[1]);
            target.Database = alias;
            target.UserID = (string)given["User"];
            target.Password = (string)given["Password"];
            // Commands run in the connection's own transaction, as in an Oracle session.
            target.IgnoreCommandTransaction = true;
            // Lets a procedure's output land in a session variable (see OracleCommand).
            target.AllowUserVariables = true;
            Inner = new MySqlConnection(target.ConnectionString);
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            try
            {
                Inner.Open();
            }
            catch (MySqlException ex)
            {
                throw new OracleException(ex.Message, ex);
            }
        }

        public void Close()
        {
            Inner.Close();
        }

        public OracleCommand CreateCommand()
        {
            OracleCommand command = new OracleCommand();
            command.Connection = this;
            return command;
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(Inner.BeginTransaction());
        }
    }

    public sealed class OracleTransaction
    {
        private readonly MySqlTransaction inner;

        internal OracleTransaction(MySqlTransaction inner)
        {
            this.inner = inner;
        }

        public void Commit()
        {
            inner.Commit();
        }

        public void Rollback()
        {
            inner.Rollback();
        }
    }

    public sealed class OracleParameter
    {
        public OracleParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public OracleParameter(string name, OracleType oracleType, int size)
        {
            ParameterName = name;
        }

        public string ParameterName { get; private set; }

        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public object Value { get; set; }
    }

    public sealed class OracleCommand
    {
        // A bind variable, written ":name" or ": name", or a quoted literal that is left alone.
        private static readonly Regex BindVariable = new Regex(@"'[^']*'|:\s*(\w+)");

        // Oracle's TO_CHAR formats that MariaDB lacks: WW, the week of the year (01 for 1-7 January),
        // and D, the day of the week (Sunday = 1).
        private static readonly Regex WeekFormat = new Regex(@"to_char\(([^,()']+),\s*'(WW|D)'\)", RegexOptions.IgnoreCase);

        public OracleConnection Connection { get; set; }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();

        // Kept for the caller only: every command runs in its connection's current transaction, if any,
        // so one whose transaction has ended runs without it.
        public OracleTransaction Transaction { get; set; }

        public int ExecuteNonQuery()
        {
            int rows = Run(Sql(), command => command.ExecuteNonQuery());
            foreach (OracleParameter parameter in Parameters.Where(p => p.Direction != ParameterDirection.Input))
            {
                parameter.Value = Run("SELECT @" + parameter.ParameterName, command => command.ExecuteScalar());
            }
            return rows;
        }

        public object ExecuteScalar()
        {
            return Run(Sql(), command => command.ExecuteScalar());
        }

        // The rows are read at once, so the reader stays readable when the connection moves on.
        public OracleDataReader ExecuteReader()
        {
            DataTable table = new DataTable();
            if (CommandType == CommandType.StoredProcedure)
                ExecuteNonQuery();
            else
                Fill(table);
            return new OracleDataReader(table);
        }

        internal void Fill(DataTable table)
        {
            Run(Sql(), command =>
            {
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                        table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
                return 0;
            });
        }

        private string Sql()
        {
            string sql = CommandText;
            if (CommandType == CommandType.StoredProcedure)
            {
                // Arguments go by position; an output lands in the session variable of its name.
                sql = "CALL " + sql + "(" + string.Join(",", Parameters.Select(p =>
                    (p.Direction == ParameterDirection.Input ? ":" : "@") + p.ParameterName)) + ")";
            }
            sql = WeekFormat.Replace(sql, m => m.Groups[2].Value.ToUpperInvariant() == "WW"
                ? "LPAD(FLOOR((DAYOFYEAR(" + m.Groups[1].Value + ") - 1) / 7) + 1, 2, '0')"
                : "LPAD(DAYOFWEEK(" + m.Groups[1].Value + "), 1, '0')");
            // Binds by name, case-insensitively; one parameter may serve a name written twice.
            return BindVariable.Replace(sql, m =>
            {
                if (!m.Groups[1].Success)
                    return m.Value;
                if (!Parameters.Any(p => string.Equals(p.ParameterName, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
                    throw new OracleException("ORA-01008: not all variables bound", null);
                return "@" + m.Groups[1].Value.ToUpperInvariant();
            });
        }

        private T Run<T>(string sql, Func<MySqlCommand, T> action)
        {
            try
            {
                using (MySqlCommand command = new MySqlCommand(sql, Connection.Inner))
                {
                    foreach (OracleParameter parameter in Parameters.Where(p => p.Direction == ParameterDirection.Input))
                        command.Parameters.AddWithValue("@" + parameter.ParameterName.ToUpperInvariant(), parameter.Value ?? DBNull.Value);
                    return action(command);
                }
            }
            catch (MySqlException ex)
            {
                throw new OracleException(ex.Message, ex);
            }
        }
    }

    public sealed class OracleDataReader : IDisposable, IEnumerable
    {
        private readonly DataTable table;
        private int row = -1;

        internal OracleDataReader(DataTable table)
        {
            this.table = table;
        }

        public bool HasRows
        {
            get { return table.Rows.Count > 0; }
        }

        public bool Read()
        {
            return ++row < table.Rows.Count;
        }

        public int GetOrdinal(string name)
        {
            int ordinal = table.Columns.IndexOf(name);
            if (ordinal < 0)
                throw new IndexOutOfRangeException(name);
            return ordinal;
        }

        public bool IsDBNull(int i)
        {
            return Value(i) is DBNull;
        }

        // As Oracle's client does, a NULL or a value of another kind throws InvalidCastException.
        public string GetString(int i)
        {
            return (string)Value(i);
        }

        public int GetInt32(int i)
        {
            return Convert.ToInt32(Value(i));
        }

        public long GetInt64(int i)
        {
            return Convert.ToInt64(Value(i));
        }

        public double GetDouble(int i)
        {
            return Convert.ToDouble(Value(i));
        }

        public DateTime GetDateTime(int i)
        {
            return (DateTime)Value(i);
        }

        // Nothing stays open: the rows were read when the command ran.
        public void Dispose()
        {
        }

        // The records, as a reader's enumeration gives them, stay readable after the reader is gone;
        // the enumeration can be reset, as Mono's BindingSource does after reading the first record.
        public IEnumerator GetEnumerator()
        {
            ArrayList records = new ArrayList();
            foreach (object record in table.CreateDataReader())
                records.Add(record);
            return records.GetEnumerator();
        }

        private object Value(int i)
        {
            return table.Rows[row][i];
        }
    }

    public sealed class OracleDataAdapter
    {
        private readonly OracleCommand command;

        public OracleDataAdapter(OracleCommand command)
        {
            this.command = command;
        }

        public int Fill(DataTable table)
        {
            command.Fill(table);
            return table.Rows.Count;
        }
    }
}
