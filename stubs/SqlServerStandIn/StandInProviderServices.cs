// Stand-in for SQL Server on MariaDB: EF6 provider services (registered in Web.config for invariant
// "SqlServerStandIn"). The provider manifest and SQL generation are SQL Server's (SqlProviderServices,
// manifest token "2008"); the commands handed out are the stand-in's, which translate the SQL for MariaDB.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.SqlServer;

namespace SqlServerStandIn
{
    /// <summary>EF6 provider services of the SQL Server stand-in.</summary>
    public sealed class StandInProviderServices : DbProviderServices
    {
        /// <summary>The instance EF's provider registration looks for.</summary>
        public static readonly StandInProviderServices Instance = new StandInProviderServices();

        private const string ManifestToken = "2008";

        private StandInProviderServices()
        {
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var sqlDefinition = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree);
            var sqlCommand = sqlDefinition.CreateCommand();
            var prototype = new StandInCommand
            {
                CommandText = sqlCommand.CommandText,
                CommandType = sqlCommand.CommandType
            };
            foreach (DbParameter p in sqlCommand.Parameters)
            {
                prototype.Parameters.Add(((ICloneable)p).Clone());
            }
            return new CommandDefinition(prototype);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(ManifestToken);
        }

        /// <summary>Hands out a fresh copy of the prototype command each time.</summary>
        private sealed class CommandDefinition : DbCommandDefinition
        {
            private readonly StandInCommand prototype;

            public CommandDefinition(StandInCommand prototype)
            {
                this.prototype = prototype;
            }

            public override DbCommand CreateCommand()
            {
                return (DbCommand)prototype.Clone();
            }
        }
    }
}
