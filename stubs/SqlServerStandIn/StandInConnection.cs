// Stand-in for SQL Server on MariaDB: a connection wrapping MySqlConnector's. Inside an ambient
// TransactionScope every wrapper with the same connection string shares one physical connection and one
// MariaDB transaction (as SQL Server lets connections of one transaction share its locks); the scope's
// outcome commits or rolls it back through a volatile enlistment.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Transactions;
using MySqlConnector;
using IsolationLevel = System.Data.IsolationLevel;

namespace SqlServerStandIn
{
    /// <summary>Connection of the SQL Server stand-in.</summary>
    public sealed class StandInConnection : DbConnection
    {
        private string connectionString = string.Empty;
        private MySqlConnection own;          // physical connection owned by this wrapper
        private AmbientTransaction ambient;   // shared physical connection of the ambient transaction
        private StandInTransaction local;
        private ConnectionState state = ConnectionState.Closed;

        public StandInConnection()
        {
        }

        public StandInConnection(string connectionString)
        {
            this.connectionString = connectionString ?? string.Empty;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            // A new value is accepted while the connection is open, and the open physical
            // connection keeps the old one; SqlConnection throws InvalidOperationException in that
            // case.
            set { connectionString = value ?? string.Empty; }
        }

        public override string Database
        {
            // Read from the connection string, so it does not change after ChangeDatabase, unlike
            // SqlConnection.Database, which reports the current database.
            get { return new MySqlConnectionStringBuilder(connectionString).Database; }
        }

        public override string DataSource
        {
            get { return new MySqlConnectionStringBuilder(connectionString).Server; }
        }

        public override string ServerVersion
        {
            get
            {
                // A closed connection gives an empty string here, where SqlConnection throws
                // InvalidOperationException.
                var physical = state == ConnectionState.Open ? Physical : null;
                return physical != null ? physical.ServerVersion : string.Empty;
            }
        }

        public override ConnectionState State
        {
            get { return state; }
        }

        protected override DbProviderFactory DbProviderFactory
        {
            get { return StandInProviderFactory.Instance; }
        }

        public override void Open()
        {
            if (state == ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            var current = Transaction.Current;
            if (current != null)
            {
                ambient = AmbientTransaction.Get(current, connectionString);
            }
            else
            {
                own = new MySqlConnection(connectionString);
                own.Open();
            }
            state = ConnectionState.Open;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (state == ConnectionState.Closed) return;
            if (local != null && local.Inner != null)
            {
                try { local.Rollback(); } catch (Exception) { }
            }
            local = null;
            if (own != null)
            {
                own.Dispose();
                own = null;
            }
            // the ambient transaction's connection stays open until the transaction ends
            ambient = null;
            state = ConnectionState.Closed;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        public override void ChangeDatabase(string databaseName)
        {
            Physical.ChangeDatabase(databaseName);
        }

        public override void EnlistTransaction(Transaction transaction)
        {
            if (transaction == null || state != ConnectionState.Open) return;
            if (ambient != null && ambient.Key == AmbientTransaction.KeyOf(transaction, connectionString)) return;
            if (local != null)
            {
                throw new InvalidOperationException("The connection has a local transaction in progress.");
            }
            if (own != null)
            {
                own.Dispose();
                own = null;
            }
            ambient = AmbientTransaction.Get(transaction, connectionString);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (state != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            if (local != null)
            {
                throw new InvalidOperationException("The connection already has a transaction.");
            }
            var physical = Physical;
            MySqlTransaction inner = null;
            if (ambient == null)
            {
                inner = isolationLevel == IsolationLevel.Unspecified ? physical.BeginTransaction() : physical.BeginTransaction(isolationLevel);
            }
            local = new StandInTransaction(this, inner, isolationLevel);
            return local;
        }

        internal void TransactionEnded(StandInTransaction transaction)
        {
            if (local == transaction) local = null;
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }

        /// <summary>The open physical connection commands run on.</summary>
        internal MySqlConnection Physical
        {
            get
            {
                if (state != ConnectionState.Open)
                {
                    throw new InvalidOperationException("The connection is not open.");
                }
                if (ambient != null && ambient.Ended)
                {
                    // the transaction this connection joined is over: go on outside it
                    ambient = null;
                    own = new MySqlConnection(connectionString);
                    own.Open();
                }
                return ambient != null ? ambient.Connection : own;
            }
        }

        /// <summary>The MariaDB transaction a command on this connection must name.</summary>
        internal MySqlTransaction PhysicalTransaction
        {
            get
            {
                if (ambient != null && !ambient.Ended) return ambient.Transaction;
                return local != null ? local.Inner : null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        /// <summary>One physical connection and MariaDB transaction per ambient transaction.</summary>
        private sealed class AmbientTransaction : IEnlistmentNotification, ISinglePhaseNotification
        {
            private static readonly Dictionary<string, AmbientTransaction> Open = new Dictionary<string, AmbientTransaction>();

            public string Key;
            public MySqlConnection Connection;
            public MySqlTransaction Transaction;
            public volatile bool Ended;

            public static string KeyOf(Transaction transaction, string connectionString)
            {
                return transaction.TransactionInformation.LocalIdentifier + "|" + connectionString;
            }

            public static AmbientTransaction Get(Transaction transaction, string connectionString)
            {
                string key = KeyOf(transaction, connectionString);
                lock (Open)
                {
                    AmbientTransaction entry;
                    if (Open.TryGetValue(key, out entry)) return entry;
                    entry = new AmbientTransaction { Key = key };
                    entry.Connection = new MySqlConnection(connectionString);
                    entry.Connection.Open();
                    try
                    {
                        entry.Transaction = entry.Connection.BeginTransaction(MapIsolation(transaction.IsolationLevel));
                        transaction.EnlistVolatile(entry, EnlistmentOptions.None);
                    }
                    catch
                    {
                        entry.Connection.Dispose();
                        throw;
                    }
                    Open.Add(key, entry);
                    return entry;
                }
            }

            private static IsolationLevel MapIsolation(System.Transactions.IsolationLevel level)
            {
                switch (level)
                {
                    case System.Transactions.IsolationLevel.ReadUncommitted: return IsolationLevel.ReadUncommitted;
                    case System.Transactions.IsolationLevel.ReadCommitted: return IsolationLevel.ReadCommitted;
                    case System.Transactions.IsolationLevel.RepeatableRead: return IsolationLevel.RepeatableRead;
                    case System.Transactions.IsolationLevel.Serializable: return IsolationLevel.Serializable;
                    // Snapshot, Chaos and Unspecified all fall back to RepeatableRead here,
                    // whereas SQL Server runs Snapshot as its own isolation level.
                    default: return IsolationLevel.RepeatableRead;
                }
            }

            private void End(bool commit)
            {
                lock (Open)
                {
                    Open.Remove(Key);
                }
                if (Ended) return;
                Ended = true;
                try
                {
                    if (commit) Transaction.Commit();
                    else Transaction.Rollback();
                }
                finally
                {
                    Transaction.Dispose();
                    Connection.Dispose();
                }
            }

            public void Prepare(PreparingEnlistment preparingEnlistment)
            {
                try
                {
                    End(true);
                    preparingEnlistment.Prepared();
                }
                catch (Exception ex)
                {
                    preparingEnlistment.ForceRollback(ex);
                }
            }

            public void Commit(Enlistment enlistment)
            {
                enlistment.Done();
            }

            public void Rollback(Enlistment enlistment)
            {
                try
                {
                    End(false);
                }
                catch (Exception)
                {
                    // the server drops the transaction with the connection anyway
                }
                enlistment.Done();
            }

            public void InDoubt(Enlistment enlistment)
            {
                try
                {
                    End(false);
                }
                catch (Exception)
                {
                }
                enlistment.Done();
            }

            public void SinglePhaseCommit(SinglePhaseEnlistment singlePhaseEnlistment)
            {
                try
                {
                    End(true);
                    singlePhaseEnlistment.Committed();
                }
                catch (Exception ex)
                {
                    singlePhaseEnlistment.Aborted(ex);
                }
            }
        }
    }
}
