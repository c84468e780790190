/*
 * Mirrors the EventWaitHandle signalling and waiting members as an interface, declared in
 * System.Threading, so code can depend on it instead of the concrete handle.
 */
namespace System.Threading
{
    public interface IEventWaitHandle: IDisposable
    {
        bool Set();
        bool Reset();
        void Close();
        bool WaitOne();
        bool WaitOne(int millisecondsTimeout);
        bool WaitOne(TimeSpan timeout);
        bool WaitOne(int millisecondsTimeout, bool exitContext);
        bool WaitOne(TimeSpan timeout, bool exitContext);
    }
}
