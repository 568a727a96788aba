// Stand-in for SQL Server Compact 4.0 over SQLite: the SQL and parameters built from one EF6
// command tree, turned into a new SqlCeCommand each time EF6 runs it.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.SqlServerCe;

namespace System.Data.Entity.SqlServerCompact
{
    internal sealed class SqlCeCommandDefinition : DbCommandDefinition
    {
        private readonly string _commandText;
        private readonly IReadOnlyList<SqlCeParameterSpec> _parameters;
        private readonly Type[] _resultTypes;

        public SqlCeCommandDefinition(string commandText, IReadOnlyList<SqlCeParameterSpec> parameters, Type[] resultTypes)
        {
            _commandText = commandText;
            _parameters = parameters;
            _resultTypes = resultTypes;
        }

        public override DbCommand CreateCommand()
        {
            var command = new SqlCeCommand { CommandText = _commandText, ResultTypes = _resultTypes };
            foreach (var spec in _parameters)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = spec.Name;
                parameter.DbType = spec.DbType;
                parameter.Value = spec.Value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }

            return command;
        }
    }

    internal sealed class SqlCeParameterSpec
    {
        public SqlCeParameterSpec(string name, DbType dbType, object value)
        {
            Name = name;
            DbType = dbType;
            Value = value;
        }

        public string Name { get; }

        public DbType DbType { get; }

        public object Value { get; }
    }
}
