/*
 * Adapts a Serilog logger to the interview engine's ILogger. Error, Warning and Information are
 * forwarded unchanged. ForContext wraps Serilog's context-enriched logger in a new adapter, so the
 * source type stays attached to later calls.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;

    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine;

    [Binding(typeof(ILogger))]
    internal class EngineLogger : ILogger
    {
        private Serilog.ILogger _log;

        public EngineLogger(Serilog.ILogger log)
        {
            _log = log;
        }

        public void Error(string warning)
        {
            _log.Error(warning);
        }

        public ILogger ForContext(Type context)
        {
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
