// Stand-in for SQL Server on MariaDB: a local transaction of the wrapping connection. Inside an
// ambient TransactionScope the shared MariaDB transaction is ended by the scope, so this one does nothing.
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>Transaction of a <see cref="StandInConnection"/>.</summary>
    public sealed class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection connection;
        private readonly IsolationLevel isolationLevel;

        internal StandInTransaction(StandInConnection connection, MySqlTransaction inner, IsolationLevel isolationLevel)
        {
            this.connection = connection;
            Inner = inner;
            this.isolationLevel = isolationLevel;
        }

        /// <summary>The MariaDB transaction; null when the ambient transaction owns the work.</summary>
        internal MySqlTransaction Inner { get; private set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return isolationLevel; }
        }

        public override void Commit()
        {
            if (Inner != null) Inner.Commit();
            Finish();
        }

        public override void Rollback()
        {
            if (Inner != null) Inner.Rollback();
            Finish();
        }

        private void Finish()
        {
            if (Inner != null) Inner.Dispose();
            Inner = null;
            connection.TransactionEnded(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null)
            {
                try
                {
                    if (connection.State == ConnectionState.Open) Inner.Rollback();
                }
                finally
                {
                    Finish();
                }
            }
            base.Dispose(disposing);
        }
    }
}
