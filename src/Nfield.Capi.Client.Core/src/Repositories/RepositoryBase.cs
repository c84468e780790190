/*
 * Base for repositories, holding a logger scoped to the concrete repository type and the registry
 * used to reach the current domain database; both are required.
 */
using Nfield.Capi.Client.Core.DataAccess;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    public abstract class RepositoryBase
    {
        protected RepositoryBase(ILogger logger, IDatabaseRegistry databaseRegistry)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(databaseRegistry, "databaseRegistry");

            // GetType returns the derived class, so log entries name the actual repository.
            Log = logger.ForContext(GetType());

            DatabaseRegistry = databaseRegistry;
        }

        protected ILogger Log { get; }

        protected IDatabaseRegistry DatabaseRegistry { get; }
    }
}
