using System;
using System.Diagnostics;
using TordeRia.DependencyInjection;

namespace TordeRia.Counters
{
    /// <summary>
    /// Times one measurement at a time: Start names it and starts the clock, Halt stops it and logs
    /// how long it took. A Start before the previous Halt starts the new measurement in its place.
    /// </summary>
    [Binding(typeof(IPerformanceMeter), Behavior = BindingBehavior.Singleton)]
    public class PerformanceMeter : IPerformanceMeter
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private string _device = string.Empty;
        private string _id;

        public void Initialize(string path, string brand, string model, string version)
        {
            _device = string.Join(" ", brand, model, version).Trim();
        }

        public void Start(string id)
        {
            _id = id;
            _stopwatch.Restart();
        }

        public void Halt()
        {
            if (_id == null)
            {
                return;
            }

            _stopwatch.Stop();
            Logging.Logger.ForContext(GetType()).Debug("{Measurement} took {Milliseconds} ms {Device}", _id, _stopwatch.ElapsedMilliseconds, _device);
            _id = null;
        }

        public void Dispose()
        {
            Halt();
            GC.SuppressFinalize(this);
        }
    }
}
