// Stand-in for SQL Server Compact 4.0 over SQLite: the SQL for the EF6 migration operations that
// the plug-in's migrations and EF6's migration history need (creating tables, history rows).
using System.Collections.Generic;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Linq;

namespace System.Data.Entity.SqlServerCompact
{
    internal sealed class SqlCeMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            foreach (var operation in migrationOperations)
            {
                switch (operation)
                {
                    case CreateTableOperation createTable:
                        yield return new MigrationStatement { Sql = CreateTable(createTable) };
                        break;
                    case HistoryOperation history:
                        // Migration statements carry SQL text alone, so the history values are
                        // written as escaped literals.
                        foreach (var tree in history.CommandTrees)
                        {
                            yield return new MigrationStatement { Sql = new SqlCeSqlGenerator(inlineValues: true).Text(tree) };
                        }

                        break;
                    default:
                        throw new NotSupportedException($"The SQL Server Compact stand-in does not migrate {operation.GetType().Name}.");
                }
            }
        }

        /// <summary>
        /// An identity key becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT, the row id.
        /// </summary>
        private static string CreateTable(CreateTableOperation operation)
        {
            var key = operation.PrimaryKey?.Columns ?? new List<string>();
            var identityKey = key.Count == 1 && operation.Columns.Any(c => c.Name == key[0] && c.IsIdentity);
            var definitions = operation.Columns.Select(column =>
                Quote(column.Name) + " " +
                (identityKey && column.Name == key[0] ? "INTEGER PRIMARY KEY AUTOINCREMENT" : StoreType(column)) +
                (column.IsNullable == false ? " NOT NULL" : string.Empty)).ToList();
            if (!identityKey && key.Count > 0)
            {
                definitions.Add($"PRIMARY KEY ({string.Join(", ", key.Select(Quote))})");
            }

            return $"CREATE TABLE {Quote(TableName(operation.Name))} ({string.Join(", ", definitions)})";
        }

        /// <summary>
        /// SQL Server type names, which System.Data.SQLite maps back to the CLR types.
        /// </summary>
        private static string StoreType(ColumnModel column)
        {
            switch (column.Type)
            {
                case PrimitiveTypeKind.Int32:
                    return "int";
                case PrimitiveTypeKind.Guid:
                    return "uniqueidentifier";
                case PrimitiveTypeKind.String:
                    return column.MaxLength == null ? "ntext" : $"nvarchar({column.MaxLength})";
                case PrimitiveTypeKind.Binary:
                    return column.MaxLength == null ? "image" : $"varbinary({column.MaxLength})";
                default:
                    throw new NotSupportedException($"The SQL Server Compact stand-in has no column type for {column.Type}.");
            }
        }

        /// <summary>
        /// SQLite has no schemas, so "dbo.CachedOperations" is the table "CachedOperations".
        /// </summary>
        private static string TableName(string name) => name.Substring(name.LastIndexOf('.') + 1);

        private static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";
    }
}
