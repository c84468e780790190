using System;
using Serilog;

namespace TordeRia.Logging
{
    /// <summary>
    /// Static access to the application's Serilog logger; until SetLogger is called it writes to
    /// Serilog's global Log.Logger.
    /// </summary>
    public static class Logger
    {
        private static ILogger _logger;

        public static void SetLogger(ILogger logger)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            _logger = logger;
        }

        public static ILogger ForContext(Type source)
        {
            return (_logger ?? Log.Logger).ForContext(source);
        }
    }
}
