namespace System.Threading
{
    /// <summary>
    /// Defines a factory for creating event wait handles
    /// </summary>
    public interface IEventWaitHandleFactory
    {
        /// <summary>
        /// A manual-reset event stays signalled until Reset; an auto-reset event lets one waiter
        /// through and then resets.
        /// </summary>
        IEventWaitHandle CreateManualResetEvent(bool initialState);
        IEventWaitHandle CreateAutoResetEvent(bool initialState);
    }
}
