using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServerCompact;
using System.Data.SqlServerCe;
using System.Diagnostics.CodeAnalysis;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage
{
    /// <summary>
    /// Registers the SQL Server Compact 4.0 provider that the context needs for its file database.
    /// </summary>
    [ExcludeFromCodeCoverage]
    class DBContextConfig : DbConfiguration
    {
        public DBContextConfig()
        {
            SetProviderServices("System.Data.SqlServerCe.4.0", SqlCeProviderServices.Instance);
            // The context opens by a connection string: EF6 makes the connection through this
            // factory and finds the provider's invariant name from the connection's factory.
            SetProviderFactory("System.Data.SqlServerCe.4.0", SqlCeProviderFactory.Instance);
            SetDefaultConnectionFactory(new SqlCeConnectionFactory("System.Data.SqlServerCe.4.0"));
        }
    }
}
