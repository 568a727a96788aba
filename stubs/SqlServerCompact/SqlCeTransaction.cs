// Stand-in for SQL Server Compact 4.0 over SQLite: SqlCeTransaction hands on to a SQLite transaction.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Passes commit, rollback, isolation level and disposal to the wrapped SQLite transaction and
    /// reports the SqlCeConnection as its connection.
    /// </summary>
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, SQLiteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SQLiteTransaction Inner { get; }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        protected override DbConnection DbConnection => _connection;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
