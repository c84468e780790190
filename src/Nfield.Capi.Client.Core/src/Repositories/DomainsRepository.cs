/*
 * Reads and writes rows of the Domains table in the master database, one row per domain id holding
 * its database id, db version and enabled features. Inserts and updates run through the injected
 * retry helper, while the lookup executes its reader directly and maps at most one row. Each call
 * opens and disposes its own connection and command.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    [ExcludeFromCodeCoverage]
    [Binding(typeof(IDomainsRepository))]
    public class DomainsRepository : RepositoryBase, IDomainsRepository
    {
        /// <summary>
        /// Executes the insert and update commands; reads do not go through it.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public DomainsRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, "retry");
            _retry = retry;
        }

        /// <summary>
        /// Requires a non-empty DomainId and DatabaseId and issues a plain INSERT, so it is meant
        /// for ids not yet stored; UpdateDomain changes an existing row.
        /// </summary>
        public void StoreDomain(Domain domain)
        {
            Ensure.ArgumentNotNull(domain, "domain");
            Ensure.ArgumentNotNullOrEmptyString(domain.DomainId, "DomainId");
            Ensure.ArgumentNotNullOrEmptyString(domain.DatabaseId, "DatabaseId");

            using (var connection = DatabaseRegistry.MasterDatabase.CreateAndOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"
                                    INSERT INTO
                                        Domains
                                    (
                                        DomainId,
                                        DatabaseId,
                                        DbVersion,
                                        EnabledFeatures)
                                    VALUES (
                                        @domainId,
                                        @databaseId,
                                        @dbVersion,
                                        @features)";

                command.AddInputParameter("domainId", domain.DomainId);
                command.AddInputParameter("databaseId", domain.DatabaseId);
                command.AddInputParameter("dbVersion", domain.DbVersion);
                command.AddInputParameter("features", domain.EnabledFeatures);

                _retry.RetryNonQuery(command);

                // The whole domain object is attached to the debug entry as properties.
                Log.WithCustomObjectProperties(domain).Debug("Domain inserted");
            }
        }

        /// <summary>
        /// Overwrites the database id, version and features of the row with the given DomainId.
        /// This method does not check how many rows were affected, so an unknown id goes unreported
        /// here.
        /// </summary>
        public void UpdateDomain(Domain domain)
        {
            Ensure.ArgumentNotNull(domain, "domain");
            Ensure.ArgumentNotNullOrEmptyString(domain.DomainId, "DomainId");
            Ensure.ArgumentNotNullOrEmptyString(domain.DatabaseId, "DatabaseId");

            using (var connection = DatabaseRegistry.MasterDatabase.CreateAndOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"
                                    UPDATE Domains SET 
                                        DatabaseId = @databaseId,
                                        DbVersion =  @dbVersion,
                                        EnabledFeatures = @features
                                    WHERE DomainId = @domainId";

                command.AddInputParameter("domainId", domain.DomainId);
                command.AddInputParameter("databaseId", domain.DatabaseId);
                command.AddInputParameter("dbVersion", domain.DbVersion);
                command.AddInputParameter("features", domain.EnabledFeatures);

                _retry.RetryNonQuery(command);

                Log.WithCustomObjectProperties(domain).Debug("Domain updated");
            }
        }

        /// <summary>
        /// Returns null when no row has this domain id.
        /// </summary>
        public Domain FindDomain(string domainId)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");

            using (var connection = DatabaseRegistry.MasterDatabase.CreateAndOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"
                        SELECT
                            DomainId,
                            DatabaseId,
                            DbVersion,
                            EnabledFeatures
                        FROM
                            Domains
                        WHERE
                            DomainId = @domainId ";

                command.AddInputParameter("domainId", domainId);

                // SingleRow tells the provider that only one row is needed, which matches the
                // single Read in ResultFromReader.
                using (var reader = command.ExecuteReader(CommandBehavior.SingleRow))
                {
                    return ResultFromReader(reader);
                }
            }
        }

        /// <summary>
        /// Maps columns by position, so their order must match the SELECT list. GetString on a
        /// DBNull value throws, so DomainId and DatabaseId are expected to be present; DbVersion
        /// may be null, and EnabledFeatures uses string.Empty as its fallback.
        /// </summary>
        private static Domain ResultFromReader(IDataReader reader)
        {
            Domain result = null;
            if (reader.Read())
            {
                result = new Domain
                {
                    DomainId = reader.GetString(0),
                    DatabaseId = reader.GetString(1),
                    DbVersion = reader.GetNullableInt32Column(2),
                    EnabledFeatures = reader.GetStringColumn(3, string.Empty)
                };
            }
            return result;
        }
    }
}
