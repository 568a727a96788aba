// Stand-in for SQL Server Compact 4.0 over SQLite: SqlCeConnection opens the .sdf file as a SQLite
// database through System.Data.SQLite. As with SQL Server Compact, a file that does not exist is
// not created on open; it fails instead (EF6 creates the file through SqlCeProviderServices).
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString = string.Empty;

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SQLiteConnection Inner { get; private set; }

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                if (State != ConnectionState.Closed)
                {
                    throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
                }

                _connectionString = value ?? string.Empty;
                Inner?.Dispose();
                // Only the "Data Source" keyword reaches SQLite in this stub, so other keywords
                // such as a password are dropped, unlike SQL Server Compact, which applies them.
                Inner = new SQLiteConnection(new SQLiteConnectionStringBuilder
                {
                    DataSource = DataSourceOf(_connectionString),
                    FailIfMissing = true
                }.ConnectionString);
            }
        }

        public override string DataSource => DataSourceOf(_connectionString);

        public override string Database => DataSource;

        /// <summary>
        /// This stub gives a fixed value, while SQL Server Compact reports its engine's full build
        /// number.
        /// </summary>
        public override string ServerVersion => "4.0";

        public override ConnectionState State => Inner?.State ?? ConnectionState.Closed;

        protected override DbProviderFactory DbProviderFactory => SqlCeProviderFactory.Instance;

        public override void Open()
        {
            if (Inner == null)
            {
                throw new InvalidOperationException("The connection string has not been set.");
            }

            Inner.Open();
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (State == ConnectionState.Closed)
            {
                return;
            }

            Inner.Close();
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        public override void ChangeDatabase(string databaseName) =>
            throw new NotSupportedException("SQL Server Compact has one database per file.");

        /// <summary>
        /// This stub ignores the isolation level and always takes SQLite's default, unlike SQL
        /// Server Compact, which honours the level asked for.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            new SqlCeTransaction(this, Inner.BeginTransaction());

        protected override DbCommand CreateDbCommand() => new SqlCeCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
                Inner?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The file path that the "Data Source" keyword of a SQL Server Compact connection string names.
        /// </summary>
        internal static string DataSourceOf(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return builder.TryGetValue("Data Source", out var dataSource) ? (string)dataSource : string.Empty;
        }
    }
}
