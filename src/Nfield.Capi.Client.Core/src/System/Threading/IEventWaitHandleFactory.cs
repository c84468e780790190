/*
 * Creates manual-reset or auto-reset wait handles with a chosen initial state.
 */
namespace System.Threading
{
    public interface IEventWaitHandleFactory
    {
        IEventWaitHandle CreateManualResetEvent(bool initialState);
        IEventWaitHandle CreateAutoResetEvent(bool initialState);
    }
}
