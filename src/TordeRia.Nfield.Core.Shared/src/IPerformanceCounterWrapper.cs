/*
 * Minimal counter contract: decrement, increment, or add an amount, each returning a long.
 */
namespace TordeRia.Nfield
{
    public interface IPerformanceCounterWrapper
    {
        long Decrement();
        long Increment();
        long IncrementBy(long value);
    }
}
