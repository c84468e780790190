using System.Data;
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;
using TordeRia.Nfield.FeatureToggling;
#if IOS
using IONewConnectionClient = MonoTouch.SqlCipher.IDbConnection;
using IONewCommandClient = MonoTouch.SqlCipher.IDbCommand;
using IONewBaseClass = System.MarshalByRefObject;
using DBTYPE = MonoTouch.SqlCipher.DbType;
using IONewDataParameterClient = MonoTouch.SqlCipher.IDataParameter;
using IONewDataRecordClient = MonoTouch.SqlCipher.IDataRecord;
using IONewCommandBehaviour = MonoTouch.SqlCipher.CommandBehavior;
using IONewCommandTypeClient = MonoTouch.SqlCipher.CommandType;
using IONewDataReaderClient = MonoTouch.SqlCipher.IDataReader;
using IONewTransaction = MonoTouch.SqlCipher.IDbTransaction;
#elif MONODROID
using IONewConnectionClient = System.Data.IDbConnection;
using IONewCommandClient = System.Data.IDbCommand;
using IONewBaseClass = System.MarshalByRefObject;
using DBTYPE = System.Data.DbType;
using IONewDataParameterClient = System.Data.IDataParameter;
using IONewDataRecordClient = System.Data.IDataRecord;
using IONewCommandBehaviour = System.Data.CommandBehavior;
using IONewCommandTypeClient = System.Data.CommandType;
using IONewDataReaderClient = System.Data.IDataReader;
using IONewTransaction = System.Data.IDbTransaction;
#endif

namespace Nfield.Capi.Client.Core.Repositories
{
    [Binding(typeof (IDomainsRepository))]
    public class DomainsRepository : RepositoryBase, IDomainsRepository
    {
        private readonly ICapiRepositoryRetry _retry;

        public DomainsRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, "retry");

            _retry = retry;
        }

        public void StoreDomain(Domain domain)
        {
            Ensure.ArgumentNotNull(domain, "domain");
            Ensure.ArgumentNotNullOrEmptyString(domain.DomainId, "DomainId");
            Ensure.ArgumentNotNullOrEmptyString(domain.DatabaseId, "DatabaseId");

            using (var connection = DatabaseRegistry.MasterDatabase.CreateConnection())
            {
                connection.Open();
                using (var command = (IONewCommandClient)connection.CreateCommand())
                {
                    command.CommandType = IONewCommandTypeClient.Text;
                    command.CommandText =
                        @"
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
                    
                    command.AddInputParameter("domainId", domain.DomainId, DBTYPE.String);
                    command.AddInputParameter("databaseId", domain.DatabaseId, DBTYPE.String);
                    command.AddInputParameter("dbVersion", domain.DbVersion, DBTYPE.String);
                    command.AddInputParameter("features", domain.EnabledFeatures, DBTYPE.String);

                    _retry.RetryNonQuery(command);
                    Log.WithCustomObjectProperties(domain).Debug("Domain inserted");
                }
            }
        }

        public void UpdateDomain(Domain domain)
        {
            Ensure.ArgumentNotNull(domain, "domain");
            Ensure.ArgumentNotNullOrEmptyString(domain.DomainId, "DomainId");
            Ensure.ArgumentNotNullOrEmptyString(domain.DatabaseId, "DatabaseId");

            using (var connection = DatabaseRegistry.MasterDatabase.CreateConnection())
            {
                connection.Open();
                using (var command = (IONewCommandClient)connection.CreateCommand())
                {
                    command.CommandType = IONewCommandTypeClient.Text;
                    command.CommandText =
                        @"
                                    UPDATE Domains SET 
                                        DatabaseId = @databaseId,
                                        DbVersion =  @dbVersion,
                                        EnabledFeatures = @features
                                    WHERE DomainId = @domainId";
                    command.AddInputParameter("domainId", domain.DomainId, DBTYPE.String);
                    command.AddInputParameter("databaseId", domain.DatabaseId, DBTYPE.String);
                    command.AddInputParameter("dbVersion", domain.DbVersion, DBTYPE.String);
                    command.AddInputParameter("features", domain.EnabledFeatures, DBTYPE.String);

                    _retry.RetryNonQuery(command);
                    Log.WithCustomObjectProperties(domain).Debug("Domain updated");
                }
            }
        }

        public Domain FindDomain(string domainId)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");

            using (IONewConnectionClient connection = DatabaseRegistry.MasterDatabase.CreateConnection())
            {
                connection.Open();
                using (var command = (IONewCommandClient)connection.CreateCommand())
                {
                    command.CommandType = IONewCommandTypeClient.Text;
                    command.CommandText =
                        @"
                        SELECT
                            DomainId,
                            DatabaseId,
                            DbVersion,
                            EnabledFeatures
                        FROM
                            Domains
                        WHERE
                            DomainId = @domainId ";
                    command.AddInputParameter("domainId", domainId, DBTYPE.String);

                    using (var reader = command.ExecuteReader(IONewCommandBehaviour.SingleRow))
                    {
                        return ResultFromReader(reader);
                    }
                }
            }
        }

        public bool IsFeatureToggleEnabled(string domainId, FeatureToggle featureToggle)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");
            Ensure.ArgumentNotNull(featureToggle, "featureToggle");

            var domain = FindDomain(domainId);
            if (domain == null || domain.EnabledFeatures == null)
            {
                return false;
            }

            return domain.EnabledFeatures.Contains(featureToggle.Name);
        }

        private static Domain ResultFromReader(IONewDataReaderClient reader)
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
