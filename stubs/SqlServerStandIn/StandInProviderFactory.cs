// Stand-in for SQL Server on MariaDB: the ADO.NET provider factory registered in Web.config
// (invariant "SqlServerStandIn"); it hands out the wrapping connection, command and parameters.
using System.Data.Common;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>Provider factory of the SQL Server stand-in.</summary>
    public sealed class StandInProviderFactory : DbProviderFactory
    {
        /// <summary>The instance DbProviderFactories looks for.</summary>
        public static readonly StandInProviderFactory Instance = new StandInProviderFactory();

        private StandInProviderFactory()
        {
        }

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new MySqlParameter();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new MySqlConnectionStringBuilder();
        }
    }
}
