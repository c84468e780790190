namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;

    /// <summary>
    /// Logger which logs the time when it was created and again when it is disposed.
    /// </summary>
    internal class StartEndLogger : DisposableObject
    {
        /// <summary>
        /// The same event id is used for both the start and the end entry.
        /// </summary>
        private const int CallTimeEvent = 99;

        private Logging.IActionsLog _log;

        private string _id;

        private string _name;

        private DateTime _start;

        /// <summary>
        /// Initializes a new instance of the <see cref="StartEndLogger" /> class.
        /// Written to log if that start event is enabled.
        /// </summary>
        /// <param name="log">The log to write the events to.</param>
        /// <param name="id">The id of the logged object.</param>
        /// <param name="name">The name of the logged object.</param>
        public StartEndLogger(Logging.IActionsLog log, string id, string name)
        {
            Ensure.ArgumentNotNull(id, "id");
            Ensure.ArgumentNotNull(name, "name");

            // The logger is armed only when a log exists and event 99 is enabled; otherwise _log
            // stays null and Dispose writes nothing. id and name are required either way.
            if (log != null && log.WillLog(CallTimeEvent))
            {
                _log = log;
                _id = id;
                _name = name;
                _start = DateTime.UtcNow;

                _log.Write(CallTimeEvent, "{0} {1} Start", _id, _name);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true if deterministic disposal has been requested.</param>
        protected override void Dispose(bool disposing)
        {
            // The end entry is written only on deterministic disposal, never from a finalizer.
            if (disposing && _log != null)
            {
                // Elapsed UTC time is truncated to whole milliseconds, so 1.9 ms is logged as 1.
                _log.Write(CallTimeEvent, "{0} {1} End ({2})", _id, _name, (int)(DateTime.UtcNow - _start).TotalMilliseconds);
            }

            base.Dispose(disposing);
        }
    }
}
