// Stand-in for SQL Server Compact 4.0 over SQLite: the ADO.NET provider factory that EF6 finds
// from a SqlCeConnection and registers under the invariant name "System.Data.SqlServerCe.4.0".
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        private SqlCeProviderFactory()
        {
        }

        public override DbConnection CreateConnection() => new SqlCeConnection();

        public override DbCommand CreateCommand() => new SqlCeCommand();
    }
}
