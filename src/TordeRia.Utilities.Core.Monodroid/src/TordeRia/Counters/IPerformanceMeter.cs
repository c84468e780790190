using System;

namespace TordeRia.Counters
{
    /// <summary>
    /// Interface to PerformanceCounters
    /// </summary>
    public interface IPerformanceMeter : IDisposable
    {
        /// <summary>
        /// Initializes the object.
        /// </summary>
        /// <param name="path">The path containing the performance data "file" (xml or database path).</param>
        /// <param name="brand">The current Brand name.</param>
        /// <param name="model">The current model name</param>
        /// <param name="version">The current model version</param>
        void Initialize(string path, string brand, string model, string version);

        /// <summary>
        /// Starts measuring the id.
        /// </summary>
        /// <param name="id">The id.</param>
        void Start(string id);

        /// <summary>
        /// Halts the current measurement (stops keeping track of time)
        /// </summary>
        void Halt();
    }
}
