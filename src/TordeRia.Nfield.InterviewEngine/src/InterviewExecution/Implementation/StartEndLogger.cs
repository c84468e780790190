/*
 * Writes a Start line with id and name when constructed and, on dispose, an End line with the
 * milliseconds elapsed since construction, so a using block around an operation brackets it in the
 * log. A null logger is allowed and makes both lines no-ops, but id and name must not be null.
 */
using System;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class StartEndLogger : DisposableObject
    {
        public StartEndLogger(ILogger logger, string id, string name)
        {
            Ensure.ArgumentNotNull(id, "id");
            Ensure.ArgumentNotNull(name, "name");

            _id = id;
            _name = name;
            _start = DateTime.UtcNow;

            if (logger == null) return;
            _log = logger.ForContext(GetType());

            _log.Information(_id + " " + _name + " Start");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The cast truncates, so 12.9 ms is logged as 12.
                _log?.Information($"{_id} {_name} End ({(int)(DateTime.UtcNow - _start).TotalMilliseconds})");
            }

            base.Dispose(disposing);
        }

        private readonly ILogger _log;
        private readonly string _id;
        private readonly string _name;
        private readonly DateTime _start;
    }
}
