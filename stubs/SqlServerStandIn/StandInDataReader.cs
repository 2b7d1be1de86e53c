// Stand-in for SQL Server on MariaDB: a data reader over MySqlConnector's that gives values the types
// SQL Server would: a computed BIGINT (COUNT(*), integer arithmetic) that fits is an int, as T-SQL's
// COUNT is, so SqlQuery<int>("SELECT COUNT(*) ...") materialises.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>Data reader of the SQL Server stand-in.</summary>
    public sealed class StandInDataReader : DbDataReader
    {
        private readonly MySqlDataReader inner;
        private readonly MySqlCommand command;
        private readonly StandInConnection closeWith;
        private bool[] narrow;

        internal StandInDataReader(MySqlDataReader inner, MySqlCommand command, StandInConnection closeWith)
        {
            this.inner = inner;
            this.command = command;
            this.closeWith = closeWith;
        }

        /// <summary>A computed long that fits becomes an int.</summary>
        internal static object Narrow(object value)
        {
            if (value is long)
            {
                long l = (long)value;
                // A value outside the int range stays a long; SQL Server's COUNT raises an
                // arithmetic overflow error instead.
                if (l >= int.MinValue && l <= int.MaxValue) return (int)l;
            }
            return value;
        }

        /// <summary>Columns that are BIGINT expressions rather than BIGINT table columns.</summary>
        private bool IsNarrowed(int ordinal)
        {
            // The column map is built on first use and cleared by NextResult. A long column with
            // no base table column, such as COUNT(*) or integer arithmetic, is reported and
            // returned as int here, where MySqlConnector reports Int64.
            if (narrow == null)
            {
                var schema = inner.GetColumnSchema();
                narrow = new bool[inner.FieldCount];
                for (int i = 0; i < narrow.Length && i < schema.Count; i++)
                {
                    narrow[i] = inner.GetFieldType(i) == typeof(long) && string.IsNullOrEmpty(schema[i].BaseColumnName);
                }
            }
            return ordinal < narrow.Length && narrow[ordinal];
        }

        public override object GetValue(int ordinal)
        {
            var value = inner.GetValue(ordinal);
            return IsNarrowed(ordinal) ? Narrow(value) : value;
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override Type GetFieldType(int ordinal)
        {
            return IsNarrowed(ordinal) ? typeof(int) : inner.GetFieldType(ordinal);
        }

        public override bool GetBoolean(int ordinal)
        {
            var v = inner.GetValue(ordinal);
            return v is bool ? (bool)v : Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        }

        public override byte GetByte(int ordinal)
        {
            return Convert.ToByte(inner.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override short GetInt16(int ordinal)
        {
            return Convert.ToInt16(inner.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(inner.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetInt64(int ordinal)
        {
            return Convert.ToInt64(inner.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(inner.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override double GetDouble(int ordinal)
        {
            return Convert.ToDouble(inner.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override float GetFloat(int ordinal)
        {
            return Convert.ToSingle(inner.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override string GetString(int ordinal)
        {
            var v = inner.GetValue(ordinal);
            return v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public override DateTime GetDateTime(int ordinal)
        {
            var v = inner.GetValue(ordinal);
            return v is DateTime ? (DateTime)v : Convert.ToDateTime(v, CultureInfo.InvariantCulture);
        }

        public override Guid GetGuid(int ordinal)
        {
            var v = inner.GetValue(ordinal);
            return v is Guid ? (Guid)v : new Guid(Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        public override char GetChar(int ordinal)
        {
            return inner.GetChar(ordinal);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override string GetDataTypeName(int ordinal)
        {
            return inner.GetDataTypeName(ordinal);
        }

        public override string GetName(int ordinal)
        {
            return inner.GetName(ordinal);
        }

        public override int GetOrdinal(string name)
        {
            return inner.GetOrdinal(name);
        }

        public override bool IsDBNull(int ordinal)
        {
            return inner.IsDBNull(ordinal);
        }

        public override int FieldCount
        {
            get { return inner.FieldCount; }
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override int Depth
        {
            get { return inner.Depth; }
        }

        public override bool HasRows
        {
            get { return inner.HasRows; }
        }

        public override bool IsClosed
        {
            get { return inner.IsClosed; }
        }

        public override int RecordsAffected
        {
            get { return inner.RecordsAffected; }
        }

        public override bool NextResult()
        {
            narrow = null;
            return inner.NextResult();
        }

        public override bool Read()
        {
            return inner.Read();
        }

        public override DataTable GetSchemaTable()
        {
            return inner.GetSchemaTable();
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        public override void Close()
        {
            // Closing this reader also disposes its command and closes the connection it was
            // given. SqlDataReader closes its connection only when the command ran with
            // CommandBehavior.CloseConnection.
            if (inner.IsClosed) return;
            inner.Close();
            command.Dispose();
            if (closeWith != null) closeWith.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
