/*
 * Reads payment transactions from a legacy SQL Server Compact file, Storage.sdf, and can delete
 * that file. The file lives in a subfolder named after this assembly, under the plugin data
 * storage directory. Both operations open their own connection through TryConnect and close it
 * when done. Every failure is swallowed: a failed connect or read gives an empty sequence, and a
 * failed delete returns silently.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage.Old
{
    internal class OldStorage
    {
        private string _connectionString;
        /// <summary>
        /// In SQL Server Compact, Max Database Size is in megabytes, Default Lock Timeout in
        /// milliseconds (300000 is five minutes) and Flush Interval in seconds.
        /// </summary>
        private const string ConnectionStringFormat =
            "Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";

        /// <summary>
        /// Read once, when the instance is created.
        /// </summary>
        private readonly string RootFolderName = PluginContext.Integration.GetDataStorageDirectoryPath();

        private string storageFolderPath;
        private const string DbExtension = ".sdf";
        private string DatabaseFileFullPath { get; set; }

        private string DbFileName => DbName + DbExtension;
        private static string DbName => "Storage";
        private string SubFolderName => GetType().Assembly.GetName().Name;
        /// <summary>
        /// The combined path is built on first use and cached in the backing field.
        /// </summary>
        private string StorageFolderPath => string.IsNullOrEmpty(storageFolderPath) ? storageFolderPath = Path.Combine(RootFolderName, SubFolderName) : storageFolderPath;

        internal IEnumerable<OldPaymentTransactionEntityItem> TryGetDataFromOldDb()
        {
            var connection = TryConnect();
            if (connection == null)
            {
                return Array.Empty<OldPaymentTransactionEntityItem>();
            }

            try
            {
                var context = new DataContext(connection);
                // The table is read here, so a missing table or unreadable file gives no data.
                return context.GetTable<OldPaymentTransactionEntityItem>().ToList();
            }
            catch
            {
                return Array.Empty<OldPaymentTransactionEntityItem>();
            }
            finally
            {
                connection?.Close();
            }
        }

        /// <summary>
        /// Opening a file that is missing or unreadable throws, and the catch turns that into null.
        /// Callers then return empty data or do nothing.
        /// </summary>
        private SqlCeConnection TryConnect()
        {
            try
            {
                DatabaseFileFullPath = Path.Combine(StorageFolderPath, DbFileName);

                _connectionString = string.Format(ConnectionStringFormat, DatabaseFileFullPath);

                var connection = new SqlCeConnection(_connectionString);
                connection.Open();

                return connection;
            }
            catch
            {
                return null;
            }
        }

        internal void RemoveData()
        {
            var connection = TryConnect();

            if (connection == null)
            {
                return;
            }

            try
            {
                var context = new DataContext(connection);
                // DeleteDatabase removes the legacy database itself, not only its rows.
                context.DeleteDatabase();
            }
            catch
            {
                return;
            }
            finally
            {
                connection?.Close();
            }
        }
    }
}
