/*
 * Opens the plugin's SQL Server Compact database through Entity Framework, exposing payment
 * transactions and cached operations. The file path joins the host's data-storage directory, a
 * folder named after this assembly and a file named after it with ".sdf", and the folder is
 * created on demand. Each new context registers the migrations initializer and creates the
 * database if it is missing.
 */
using System.Data.Entity;
using System.Data.Entity.SqlServerCompact;
using Brarovo.Front.Api.EfstaFr.Enums;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;
using Brarovo.Front.Api.EfstaFr.Models;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.IO;
using Brarovo.Front.Api.EfstaFr.Migrations;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage
{
    [DbConfigurationType(typeof(DBContextConfig))]
    class PluginDbContext : DbContext
    {
        public DbSet<PaymentTransactionEntityItem> PaymentTransactions { get; set; }
        public DbSet<CachedOperationEntityItem> CacheOperation { get; set; }

        /// <summary>
        /// Data Source takes DatabaseFileFullPath; the size cap is in megabytes, the lock timeout
        /// in milliseconds (300000 is 300 seconds) and the flush interval in seconds.
        /// </summary>
        private const string ConnectionStringFormat =
            "Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";

        private static string ConnectionString => string.Format(ConnectionStringFormat, DatabaseFileFullPath);

        private static string _storageFolderPath;

        private static string DatabaseFileFullPath =>
            Path.Combine(StorageFolderPath, DbFileName);

        /// <summary>
        /// The combined path is cached after the first call, but CreateDirectory runs on every
        /// call, so a deleted folder is recreated before the next connection.
        /// </summary>
        private static string StorageFolderPath
        {
            get
            {
                if (string.IsNullOrEmpty(_storageFolderPath))
                {
                    _storageFolderPath = Path.Combine(RootFolderName, SubFolderName);
                }
                Directory.CreateDirectory(_storageFolderPath);
                return _storageFolderPath;
            }
        }

        private static string SubFolderName => typeof(PluginDbContext).Assembly.GetName().Name;

        /// <summary>
        /// GetExecutingAssembly returns the assembly holding this code, the same one SubFolderName
        /// reads, so for an assembly named X the file is {root}\X\X.sdf.
        /// </summary>
        private static string DbFileName => Assembly.GetExecutingAssembly().GetName().Name + ".sdf";

        private static string RootFolderName => PluginContext.Integration.GetDataStorageDirectoryPath();

        public PluginDbContext()
            : base(ConnectionString)
        {
            // The initializer is registered for the context type, so each construction replaces it
            // with an equivalent one.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<PluginDbContext, Configuration>());
            Database.CreateIfNotExists();
        }
    }
}
