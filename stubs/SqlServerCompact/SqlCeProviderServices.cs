// Stand-in for SQL Server Compact 4.0 over SQLite: the EF6 provider services. It builds SQLite SQL
// for the command trees EF6 gives it, creates, finds and deletes the database file, and serves the
// migration SQL generator. The store types are those of EF6's own SQL Server provider manifest.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.SqlServer;
using System.Data.SqlServerCe;
using System.IO;

namespace System.Data.Entity.SqlServerCompact
{
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        public const string ProviderInvariantName = "System.Data.SqlServerCe.4.0";

        private const string ManifestToken = "4.0";

        public static SqlCeProviderServices Instance { get; } = new SqlCeProviderServices();

        private SqlCeProviderServices()
        {
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(
                () => new SqlCeMigrationSqlGenerator(), ProviderInvariantName));
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree) =>
            new SqlCeSqlGenerator(inlineValues: false).Generate(commandTree);

        protected override string GetDbProviderManifestToken(DbConnection connection) => ManifestToken;

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) =>
            SqlProviderServices.Instance.GetProviderManifest("2008");

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) =>
            File.Exists(SqlCeConnection.DataSourceOf(connection.ConnectionString));

        /// <summary>
        /// Creates the empty file; EF6 migrations then create the tables in it.
        /// </summary>
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var path = SqlCeConnection.DataSourceOf(connection.ConnectionString);
            if (File.Exists(path))
            {
                throw new InvalidOperationException($"The database file '{path}' already exists.");
            }

            File.Create(path).Dispose();
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) =>
            File.Delete(SqlCeConnection.DataSourceOf(connection.ConnectionString));
    }
}
