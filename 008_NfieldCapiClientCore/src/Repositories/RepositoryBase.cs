/*
 * Base for repositories that holds a required logger and database registry, both set once in the
 * constructor and visible only to subclasses.
 */
using Nfield.Capi.Client.Core.DataAccess;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    public abstract class RepositoryBase
    {
        protected ILogger Log { get; private set; }
        protected IDatabaseRegistry DatabaseRegistry { get; private set; }

        protected RepositoryBase(ILogger logger, IDatabaseRegistry databaseRegistry)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(databaseRegistry, "databaseRegistry");

            // GetType() returns the runtime subclass, so each repository's log events carry that
            // subclass as their source context.
            Log = logger.ForContext(GetType());
            DatabaseRegistry = databaseRegistry;
        }
    }
}
