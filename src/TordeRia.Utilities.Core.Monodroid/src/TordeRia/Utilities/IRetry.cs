namespace TordeRia.Utilities
{
    /// <summary>
    /// A parameterless callback used by IRetry.
    /// </summary>
    public delegate void RetryAction();

    /// <summary>
    /// Repeats the action while it throws; the wait between attempts doubles, for example 100, 200,
    /// 400 ms.
    /// </summary>
    public interface IRetry
    {
        /// <summary>
        /// Executes an action with retrying while being exceptioon. After each retry, the retry is increased within a powers of two.
        /// </summary>
        void RetryExponential(
            RetryAction action,
            int maxAttempts,
            int startMillisecondsInterval);
    }
}
