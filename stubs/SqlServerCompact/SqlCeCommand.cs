// Stand-in for SQL Server Compact 4.0 over SQLite: SqlCeCommand runs its text through a SQLite
// command and hands back a SqlCeDataReader, the reader type that LINQ to SQL compiles against.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SQLiteCommand _inner = new SQLiteCommand();
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;

        public override string CommandText
        {
            get => _inner.CommandText;
            set => _inner.CommandText = value;
        }

        public override int CommandTimeout
        {
            get => _inner.CommandTimeout;
            set => _inner.CommandTimeout = value;
        }

        public override CommandType CommandType
        {
            get => _inner.CommandType;
            set => _inner.CommandType = value;
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        /// <summary>
        /// The CLR types that EF6 expects for the result columns, set by SqlCeProviderServices;
        /// SQLite itself reports its own storage types (Int64 for an int column, for one).
        /// </summary>
        internal Type[] ResultTypes { get; set; }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set
            {
                _connection = (SqlCeConnection)value;
                _inner.Connection = _connection?.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set
            {
                _transaction = (SqlCeTransaction)value;
                _inner.Transaction = _transaction?.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        public override int ExecuteNonQuery()
        {
            Bind();
            return _inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            Bind();
            return _inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Bind();
            return new SqlCeDataReader(_inner.ExecuteReader(behavior), ResultTypes);
        }

        public override void Prepare()
        {
        }

        public override void Cancel() => _inner.Cancel();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The SQLite command keeps the connection it was given, even if the SqlCeConnection was
        /// given a new connection string since.
        /// </summary>
        private void Bind() => _inner.Connection = _connection?.Inner;
    }
}
