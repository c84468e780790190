/*
 * A minimal logger: ForContext returns a logger for a type, and three calls log at three
 * severities.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System;

    public interface ILogger
    {
        ILogger ForContext(Type context);
        void Information(string information);
        void Warning(string warning);
        void Error(string warning);
    }
}
