// Stand-in for SQL Server Compact 4.0 over SQLite: SqlCeDataReader reads the rows of a SQLite
// reader. Mono's LINQ to SQL looks this type up beside SqlCeConnection and compiles its
// materializers against its typed getters; EF6 reads values through GetValue.
using System.Collections;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SQLiteDataReader _inner;
        private readonly Type[] _resultTypes;

        internal SqlCeDataReader(SQLiteDataReader inner, Type[] resultTypes)
        {
            _inner = inner;
            _resultTypes = resultTypes;
        }

        public override int Depth => _inner.Depth;

        public override int FieldCount => _inner.FieldCount;

        public override bool HasRows => _inner.HasRows;

        public override bool IsClosed => _inner.IsClosed;

        public override int RecordsAffected => _inner.RecordsAffected;

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read() => _inner.Read();

        public override bool NextResult() => _inner.NextResult();

        public override void Close() => _inner.Close();

        public override string GetName(int ordinal) => _inner.GetName(ordinal);

        public override int GetOrdinal(string name) => _inner.GetOrdinal(name);

        public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);

        public override Type GetFieldType(int ordinal) => ResultType(ordinal) ?? _inner.GetFieldType(ordinal);

        public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);

        /// <summary>
        /// Gives the value as the CLR type that EF6 expects for the column, where it told one.
        /// </summary>
        public override object GetValue(int ordinal)
        {
            var value = _inner.GetValue(ordinal);
            var type = ResultType(ordinal);
            if (type == null || value is DBNull || type.IsInstanceOfType(value))
            {
                return value;
            }

            // SQLite has no Guid storage type, so this stub rebuilds a Guid from the stored bytes
            // or text, whereas SQL Server Compact returns the stored Guid as it is.
            if (type == typeof(Guid))
            {
                return value is byte[] bytes ? new Guid(bytes) : new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            // SQL Server Compact returns each column in its own type, but this stub converts: an
            // Int64 of 5 becomes the Int32 5, and a value beyond the Int32 range throws
            // OverflowException.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }

            return count;
        }

        public override bool GetBoolean(int ordinal) => _inner.GetBoolean(ordinal);

        public override byte GetByte(int ordinal) => _inner.GetByte(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) =>
            _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

        public override char GetChar(int ordinal) => _inner.GetChar(ordinal);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) =>
            _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override DateTime GetDateTime(int ordinal) => _inner.GetDateTime(ordinal);

        public override decimal GetDecimal(int ordinal) => _inner.GetDecimal(ordinal);

        public override double GetDouble(int ordinal) => _inner.GetDouble(ordinal);

        public override float GetFloat(int ordinal) => _inner.GetFloat(ordinal);

        public override Guid GetGuid(int ordinal) => _inner.GetGuid(ordinal);

        public override short GetInt16(int ordinal) => _inner.GetInt16(ordinal);

        public override int GetInt32(int ordinal) => _inner.GetInt32(ordinal);

        public override long GetInt64(int ordinal) => _inner.GetInt64(ordinal);

        public override string GetString(int ordinal) => _inner.GetString(ordinal);

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }

            base.Dispose(disposing);
        }

        private Type ResultType(int ordinal) =>
            _resultTypes != null && ordinal < _resultTypes.Length ? _resultTypes[ordinal] : null;
    }
}
