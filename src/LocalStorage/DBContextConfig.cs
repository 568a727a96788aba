using System.Data.Entity;
using System.Data.Entity.SqlServerCompact;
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
        }
    }
}
