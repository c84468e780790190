namespace TordeRia.Counters
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;

    using TordeRia.DependencyInjection;

    /// <summary>
    /// Times one measurement at a time: Start begins timing an id (ending the one running), Halt
    /// ends it. Once initialized with a path, each ended measurement is appended there as a line
    /// "id, milliseconds, brand, model, version".
    /// </summary>
    [Binding(typeof(IPerformanceMeter), Behavior = BindingBehavior.Singleton)]
    public class PerformanceMeter : DisposableObject, IPerformanceMeter
    {
        private readonly object _syncRoot = new object();
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private string _path;
        private string _device;
        private string _currentId;

        public void Initialize(string path, string brand, string model, string version)
        {
            lock (_syncRoot)
            {
                _path = path;
                _device = string.Join(", ", brand, model, version);
            }
        }

        public void Start(string id)
        {
            lock (_syncRoot)
            {
                HaltCurrent();
                _currentId = id;
                _stopwatch.Restart();
            }
        }

        public void Halt()
        {
            lock (_syncRoot)
            {
                HaltCurrent();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Halt();
            }

            base.Dispose(disposing);
        }

        private void HaltCurrent()
        {
            if (_currentId == null)
            {
                return;
            }

            _stopwatch.Stop();
            if (!string.IsNullOrEmpty(_path))
            {
                File.AppendAllText(_path, string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}{3}",
                    _currentId, _stopwatch.ElapsedMilliseconds, _device, Environment.NewLine));
            }

            _currentId = null;
        }
    }
}
