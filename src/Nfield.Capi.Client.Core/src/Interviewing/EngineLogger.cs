/*
 * Adapts the interview engine's logger interface onto a Serilog logger by passing Error, Warning
 * and Information messages straight through.
 */
using System;
using TordeRia;
using TordeRia.DependencyInjection;
using ILogger = Serilog.ILogger;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(TordeRia.Nfield.InterviewEngine.ILogger))]
    internal class EngineLogger : TordeRia.Nfield.InterviewEngine.ILogger
    {
        private readonly ILogger _log;

        public EngineLogger(ILogger log)
        {
            // The logger is not null-checked here, unlike the dependencies of the other classes.
            _log = log;
        }

        public void Error(string warning)
        {
            _log.Error(warning);
        }

        public TordeRia.Nfield.InterviewEngine.ILogger ForContext(Type context)
        {
            // The Serilog logger for the given context is wrapped in a new adapter, so
            // context-scoped loggers still satisfy the engine's interface.
            return new EngineLogger(_log.ForContext(context));
        }

        public void Information(string information)
        {
            _log.Information(information);
        }

        public void Warning(string warning)
        {
            _log.Warning(warning);
        }
    }
}
