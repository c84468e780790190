/*
 * Supplies the current local time and the machine's UTC offset in minutes. It is registered as an
 * execution-context extension whose attach and detach do nothing.
 */
using System;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using System.ServiceModel;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal class LocalDateProvider : ILocalDateProvider, IExtension<ExecutionContext>
    {
        public DateTime LocalDate
        {
            get { return DateTime.Now; }
        }

        public int UtcOffsetInMinutes
        {
            // The offset is taken for the current moment, so it follows daylight-saving changes;
            // UTC+5:30 gives 330.
            get { return (int) TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes; }
        }

        public void Attach(ExecutionContext owner)
        {
            Unused.Parameter(owner);
        }

        public void Detach(ExecutionContext owner)
        {
            Unused.Parameter(owner);
        }
    }
}
