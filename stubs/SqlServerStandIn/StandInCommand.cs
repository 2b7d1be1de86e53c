// Stand-in for SQL Server on MariaDB: a command that, just before it runs, translates its T-SQL into
// MariaDB SQL (TSqlTranslator) and turns its parameters (SqlParameter or any DbParameter; only name and
// value are taken) into MySqlConnector parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>Command of the SQL Server stand-in.</summary>
    public sealed class StandInCommand : DbCommand, ICloneable
    {
        private readonly StandInParameterCollection parameters = new StandInParameterCollection();
        private StandInConnection connection;
        private StandInTransaction transaction;
        private MySqlCommand running;

        public StandInCommand()
        {
            CommandTimeout = 30;
            CommandType = CommandType.Text;
            UpdatedRowSource = UpdateRowSource.None;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                if (value != null && !(value is StandInConnection))
                {
                    throw new ArgumentException("The SQL Server stand-in runs commands on its own connections only.");
                }
                connection = (StandInConnection)value;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (StandInTransaction)value; }
        }

        public override void Cancel()
        {
            var cmd = running;
            if (cmd != null) cmd.Cancel();
        }

        /// <summary>
        /// Empty in this stub. SqlCommand.Prepare creates a prepared statement on the server,
        /// whereas here nothing is prepared.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            // Gives a MySqlParameter, where SqlCommand's CreateParameter gives a SqlParameter.
            return new MySqlParameter();
        }

        public override int ExecuteNonQuery()
        {
            using (var cmd = BuildCommand())
            {
                try
                {
                    running = cmd;
                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    running = null;
                }
            }
        }

        public override object ExecuteScalar()
        {
            using (var cmd = BuildCommand())
            {
                try
                {
                    running = cmd;
                    return StandInDataReader.Narrow(cmd.ExecuteScalar());
                }
                finally
                {
                    running = null;
                }
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // the physical connection may be shared by an ambient transaction: the wrapper closes its own
            bool closeConnection = (behavior & CommandBehavior.CloseConnection) != 0;
            var cmd = BuildCommand();
            try
            {
                var reader = cmd.ExecuteReader(behavior & ~CommandBehavior.CloseConnection);
                return new StandInDataReader(reader, cmd, closeConnection ? connection : null);
            }
            catch
            {
                cmd.Dispose();
                throw;
            }
        }

        /// <summary>The MySqlConnector command with translated text and converted parameters.</summary>
        private MySqlCommand BuildCommand()
        {
            if (connection == null)
            {
                throw new InvalidOperationException("The command has no connection.");
            }
            var physical = connection.Physical;
            var cmd = physical.CreateCommand();
            cmd.CommandTimeout = CommandTimeout;
            cmd.CommandType = CommandType;
            cmd.Transaction = connection.PhysicalTransaction;

            foreach (DbParameter p in parameters)
            {
                // Only name and value are passed on; Direction, DbType and Size are dropped.
                // Output and return-value parameters therefore get no values back, unlike with
                // SqlCommand.
                cmd.Parameters.Add(new MySqlParameter(MySqlName(p.ParameterName), p.Value ?? DBNull.Value));
            }
            string text = CommandText ?? string.Empty;
            cmd.CommandText = CommandType == CommandType.Text ? RenameParameters(TSqlTranslator.Translate(text)) : text;
            return cmd;
        }

        /// <summary>EF names its parameters @0, @1...: MySqlConnector wants names starting with a letter.</summary>
        private static string MySqlName(string name)
        {
            name = (name ?? string.Empty).TrimStart('@', '?', ':');
            return name.Length > 0 && char.IsDigit(name[0]) ? "p__" + name : name;
        }

        private static readonly Regex NumberedParameter = new Regex(@"(?<![\w@])@(\d+)\b");

        private static string RenameParameters(string sql)
        {
            if (sql.IndexOf('@') < 0) return sql;
            // parameters outside string literals only
            var parts = Regex.Split(sql, @"('(?:[^'\\]|''|\\.)*')");
            for (int i = 0; i < parts.Length; i += 2)
            {
                parts[i] = NumberedParameter.Replace(parts[i], "@p__$1");
            }
            return string.Concat(parts);
        }

        public object Clone()
        {
            var copy = new StandInCommand
            {
                CommandText = CommandText,
                CommandTimeout = CommandTimeout,
                CommandType = CommandType,
                UpdatedRowSource = UpdatedRowSource,
                DesignTimeVisible = DesignTimeVisible,
                connection = connection,
                transaction = transaction
            };
            foreach (DbParameter p in parameters)
            {
                var cloneable = p as ICloneable;
                copy.parameters.Add(cloneable != null
                    ? cloneable.Clone()
                    : new MySqlParameter(p.ParameterName, p.Value) { Direction = p.Direction, DbType = p.DbType, IsNullable = p.IsNullable, Size = p.Size });
            }
            return copy;
        }
    }

    /// <summary>Parameters of a <see cref="StandInCommand"/>: any DbParameter, SqlParameter included.</summary>
    public sealed class StandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();
        private readonly object syncRoot = new object();

        private static DbParameter Check(object value)
        {
            var p = value as DbParameter;
            // Any DbParameter is accepted here, whereas SqlParameterCollection accepts only
            // SqlParameter and throws InvalidCastException for other parameter types.
            if (p == null) throw new ArgumentException("Only DbParameter objects can be added.", "value");
            return p;
        }

        private static string Bare(string name)
        {
            return (name ?? string.Empty).TrimStart('@', '?', ':');
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override object SyncRoot
        {
            get { return syncRoot; }
        }

        public override bool IsFixedSize
        {
            get { return false; }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override bool IsSynchronized
        {
            get { return false; }
        }

        public override int Add(object value)
        {
            items.Add(Check(value));
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var v in values) Add(v);
        }

        public override void Clear()
        {
            items.Clear();
        }

        public override bool Contains(object value)
        {
            return items.Contains(value as DbParameter);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)items).CopyTo(array, index);
        }

        public override System.Collections.IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        protected override DbParameter GetParameter(int index)
        {
            return items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0) throw new IndexOutOfRangeException("No parameter named " + parameterName);
            return items[i];
        }

        public override int IndexOf(object value)
        {
            return items.IndexOf(value as DbParameter);
        }

        public override int IndexOf(string parameterName)
        {
            string bare = Bare(parameterName);
            return items.FindIndex(p => string.Equals(Bare(p.ParameterName), bare, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value)
        {
            items.Insert(index, Check(value));
        }

        public override void Remove(object value)
        {
            items.Remove(value as DbParameter);
        }

        public override void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            int i = IndexOf(parameterName);
            // A name that is not found is ignored here, whereas SqlParameterCollection.RemoveAt
            // throws IndexOutOfRangeException.
            if (i >= 0) items.RemoveAt(i);
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            items[index] = value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            int i = IndexOf(parameterName);
            // An unknown name appends the parameter here, whereas SqlParameterCollection throws
            // IndexOutOfRangeException.
            if (i < 0) items.Add(value);
            else items[i] = value;
        }
    }
}
