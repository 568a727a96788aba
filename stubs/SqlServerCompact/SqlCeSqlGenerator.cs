// Stand-in for SQL Server Compact 4.0 over SQLite: turns the EF6 command trees that the plug-in and
// EF6 migrations send (queries with filters, ordering, limits and EXISTS; inserts returning the
// generated key; deletes) into SQLite SQL. Values go as parameters, or, for migration statements,
// which carry SQL text alone, as escaped literals.
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;

namespace System.Data.Entity.SqlServerCompact
{
    /// <summary>
    /// Turns an EF6 command tree into one SQL string plus a parameter list, using a fresh instance
    /// for each tree because _parameters and _groupVariables only grow. Generate first records the
    /// tree's own parameters and then calls Text, which hands queries to Relation (a whole SELECT,
    /// recursive through From for nested inputs) and inserts and deletes to their own builders.
    /// Scalar renders every column, operator and value inside them. Each constant becomes a new
    /// parameter p0, p1 and so on, numbered after those already listed, unless inlineValues asks
    /// for literals. While an INSERT or DELETE is built, _dmlTarget makes its columns unqualified,
    /// and GroupBy's entries in _groupVariables make Alias resolve a group variable to its input's
    /// name. An expression, literal, operator or parameter type that has no case here throws
    /// NotSupportedException.
    /// </summary>
    internal sealed class SqlCeSqlGenerator
    {
        private readonly bool _inlineValues;
        private readonly List<SqlCeParameterSpec> _parameters = new List<SqlCeParameterSpec>();
        private readonly Dictionary<string, string> _groupVariables = new Dictionary<string, string>();

        /// <summary>
        /// The variable of an INSERT or DELETE target, whose columns SQLite wants unqualified.
        /// </summary>
        private string _dmlTarget;

        public SqlCeSqlGenerator(bool inlineValues)
        {
            _inlineValues = inlineValues;
        }

        public SqlCeCommandDefinition Generate(DbCommandTree tree)
        {
            foreach (var parameter in tree.Parameters)
            {
                _parameters.Add(new SqlCeParameterSpec(parameter.Key, DbTypeOf(parameter.Value), null));
            }

            var sql = Text(tree);
            var resultType = (tree as DbQueryCommandTree)?.Query.ResultType ?? (tree as DbInsertCommandTree)?.Returning?.ResultType;
            return new SqlCeCommandDefinition(sql, _parameters, resultType == null ? null : ResultTypes(resultType));
        }

        public string Text(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Relation(query.Query);
                case DbInsertCommandTree insert:
                    return Insert(insert);
                case DbDeleteCommandTree delete:
                    return Delete(delete);
                default:
                    throw NotSupported(tree.GetType().Name);
            }
        }

        private string Insert(DbInsertCommandTree insert)
        {
            var table = Table(insert.Target);
            var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
            _dmlTarget = insert.Target.VariableName;
            var sql = clauses.Count == 0
                ? $"INSERT INTO {table} DEFAULT VALUES"
                : $"INSERT INTO {table} ({string.Join(", ", clauses.Select(c => Scalar(c.Property)))}) " +
                  $"VALUES ({string.Join(", ", clauses.Select(c => Scalar(c.Value)))})";
            _dmlTarget = null;

            if (insert.Returning != null)
            {
                var alias = Quote(insert.Target.VariableName);
                sql += $";\nSELECT {Columns(insert.Returning)} FROM {table} AS {alias} WHERE {alias}.rowid = last_insert_rowid()";
            }

            return sql;
        }

        private string Delete(DbDeleteCommandTree delete)
        {
            _dmlTarget = delete.Target.VariableName;
            var sql = $"DELETE FROM {Table(delete.Target)} WHERE {Scalar(delete.Predicate)}";
            _dmlTarget = null;
            return sql;
        }

        /// <summary>
        /// A whole SELECT statement for an expression that yields rows.
        /// </summary>
        private string Relation(DbExpression expression)
        {
            switch (expression)
            {
                case DbScanExpression scan:
                    return $"SELECT * FROM {Quote(TableName(scan.Target))}";
                case DbFilterExpression filter:
                    return $"SELECT * FROM {From(filter.Input)} WHERE {Scalar(filter.Predicate)}";
                case DbProjectExpression project:
                    return $"SELECT {Columns(project.Projection)} FROM {From(project.Input)}";
                case DbSortExpression sort:
                    return $"SELECT * FROM {From(sort.Input)} ORDER BY {string.Join(", ", sort.SortOrder.Select(SortKey))}";
                case DbLimitExpression limit when limit.Argument is DbSortExpression:
                    return $"{Relation(limit.Argument)} LIMIT {Scalar(limit.Limit)}";
                case DbLimitExpression limit:
                    return $"SELECT * FROM ({Relation(limit.Argument)}) LIMIT {Scalar(limit.Limit)}";
                case DbGroupByExpression groupBy:
                    return GroupBy(groupBy);
                case DbNewInstanceExpression rows when rows.Arguments.Count == 1:
                    // A collection of one row, such as the single-row table that Any() is projected over.
                    return $"SELECT {Columns(rows.Arguments[0])}";
                default:
                    throw NotSupported(expression.ExpressionKind.ToString());
            }
        }

        /// <summary>
        /// Grouping with COUNT, as EF6 counts the rows of its migration history.
        /// </summary>
        private string GroupBy(DbGroupByExpression groupBy)
        {
            var input = groupBy.Input;
            _groupVariables[input.GroupVariableName] = input.VariableName;
            var row = (RowType)((CollectionType)groupBy.ResultType.EdmType).TypeUsage.EdmType;
            var keys = groupBy.Keys.Select(Scalar).ToList();
            var columns = keys.Concat(groupBy.Aggregates.Select(Aggregate))
                .Select((sql, i) => $"{sql} AS {Quote(row.Properties[i].Name)}");
            return $"SELECT {string.Join(", ", columns)} FROM {From(input.Expression, input.VariableName)}" +
                   (keys.Count > 0 ? " GROUP BY " + string.Join(", ", keys) : string.Empty);
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var function = (aggregate as DbFunctionAggregate)?.Function.Name;
            if (function != "Count" && function != "BigCount")
            {
                throw NotSupported("the aggregate " + function);
            }

            return aggregate.Arguments.Count == 0 || aggregate.Arguments[0] is DbConstantExpression
                ? "COUNT(*)"
                : $"COUNT({Scalar(aggregate.Arguments[0])})";
        }

        private string From(DbExpressionBinding binding) => From(binding.Expression, binding.VariableName);

        private string From(DbExpression expression, string variableName) =>
            expression is DbScanExpression scan
                ? $"{Quote(TableName(scan.Target))} AS {Quote(variableName)}"
                : $"({Relation(expression)}) AS {Quote(variableName)}";

        private string Columns(DbExpression projection)
        {
            if (projection is DbNewInstanceExpression row && row.ResultType.EdmType is RowType rowType)
            {
                return string.Join(", ", row.Arguments.Select((argument, i) => $"{Scalar(argument)} AS {Quote(rowType.Properties[i].Name)}"));
            }

            return Scalar(projection);
        }

        private string SortKey(DbSortClause clause) => Scalar(clause.Expression) + (clause.Ascending ? " ASC" : " DESC");

        private string Scalar(DbExpression expression)
        {
            switch (expression)
            {
                case DbPropertyExpression property when property.Instance is DbVariableReferenceExpression variable:
                    return variable.VariableName == _dmlTarget
                        ? Quote(property.Property.Name)
                        : $"{Quote(Alias(variable.VariableName))}.{Quote(property.Property.Name)}";
                case DbConstantExpression constant:
                    return Value(constant.Value, constant.ResultType);
                case DbNullExpression _:
                    return "NULL";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbComparisonExpression comparison:
                    return $"({Scalar(comparison.Left)} {Operator(comparison.ExpressionKind)} {Scalar(comparison.Right)})";
                case DbAndExpression and:
                    return $"({Scalar(and.Left)} AND {Scalar(and.Right)})";
                case DbOrExpression or:
                    return $"({Scalar(or.Left)} OR {Scalar(or.Right)})";
                case DbNotExpression not:
                    return $"(NOT {Scalar(not.Argument)})";
                case DbIsNullExpression isNull:
                    return $"({Scalar(isNull.Argument)} IS NULL)";
                case DbCaseExpression @case:
                    var whens = @case.When.Select((when, i) => $" WHEN {Scalar(when)} THEN {Scalar(@case.Then[i])}");
                    return $"(CASE{string.Concat(whens)} ELSE {Scalar(@case.Else)} END)";
                case DbIsEmptyExpression isEmpty:
                    return $"(NOT EXISTS ({Relation(isEmpty.Argument)}))";
                case DbElementExpression element:
                    return $"({Relation(element.Argument)})";
                case DbCastExpression cast:
                    return Scalar(cast.Argument);
                default:
                    throw NotSupported(expression.ExpressionKind.ToString());
            }
        }

        private string Alias(string variableName) =>
            _groupVariables.TryGetValue(variableName, out var alias) ? alias : variableName;

        private string Value(object value, TypeUsage type)
        {
            if (!_inlineValues)
            {
                var name = "p" + _parameters.Count.ToString(CultureInfo.InvariantCulture);
                _parameters.Add(new SqlCeParameterSpec(name, DbTypeOf(type), value));
                return "@" + name;
            }

            switch (value)
            {
                case null:
                    return "NULL";
                case string text:
                    return "'" + text.Replace("'", "''") + "'";
                case byte[] bytes:
                    return "X'" + BitConverter.ToString(bytes).Replace("-", string.Empty) + "'";
                case Guid guid:
                    return "X'" + BitConverter.ToString(guid.ToByteArray()).Replace("-", string.Empty) + "'";
                case bool flag:
                    return flag ? "1" : "0";
                case int number:
                    return number.ToString(CultureInfo.InvariantCulture);
                default:
                    throw NotSupported("literal of type " + value.GetType().Name);
            }
        }

        private static string Operator(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return "=";
                case DbExpressionKind.NotEquals: return "<>";
                case DbExpressionKind.LessThan: return "<";
                case DbExpressionKind.LessThanOrEquals: return "<=";
                case DbExpressionKind.GreaterThan: return ">";
                case DbExpressionKind.GreaterThanOrEquals: return ">=";
                default: throw NotSupported(kind.ToString());
            }
        }

        private static string Table(DbExpressionBinding target) =>
            Quote(TableName(((DbScanExpression)target.Expression).Target));

        private static string TableName(EntitySetBase set) => (set as EntitySet)?.Table ?? set.Name;

        private static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

        private static Type[] ResultTypes(TypeUsage type)
        {
            if (type.EdmType is CollectionType collection)
            {
                type = collection.TypeUsage;
            }

            return type.EdmType is RowType row
                ? row.Properties.Select(property => ClrType(property.TypeUsage)).ToArray()
                : new[] { ClrType(type) };
        }

        private static Type ClrType(TypeUsage type) => (type.EdmType as PrimitiveType)?.ClrEquivalentType;

        private static DbType DbTypeOf(TypeUsage type)
        {
            switch ((type.EdmType as PrimitiveType)?.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Binary: return DbType.Binary;
                case PrimitiveTypeKind.Boolean: return DbType.Boolean;
                case PrimitiveTypeKind.Guid: return DbType.Guid;
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.Int64: return DbType.Int64;
                case PrimitiveTypeKind.String: return DbType.String;
                default: throw NotSupported("parameter of type " + type.EdmType.Name);
            }
        }

        private static NotSupportedException NotSupported(string what) =>
            new NotSupportedException($"The SQL Server Compact stand-in does not translate {what}.");
    }
}
