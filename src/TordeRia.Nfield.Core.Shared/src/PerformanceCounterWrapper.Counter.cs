using System.Threading;

namespace TordeRia.Nfield
{
    /// <summary>
    /// A thread-safe in-process counter.
    /// </summary>
    public partial class PerformanceCounterWrapper
    {
        /// <summary>
        /// This field is only touched through Interlocked, so concurrent calls never lose an
        /// update. Each call returns the new value.
        /// </summary>
        private long _value;

        public long Decrement()
        {
            return Interlocked.Decrement(ref _value);
        }

        public long Increment()
        {
            return Interlocked.Increment(ref _value);
        }

        public long IncrementBy(long value)
        {
            // A negative value subtracts. On overflow the value wraps around instead of throwing.
            return Interlocked.Add(ref _value, value);
        }
    }
}
