/*
 * Exposes the Set, Reset, Close and WaitOne overloads of EventWaitHandle as a disposable
 * interface, which IEventWaitHandleFactory hands out as manual- or auto-reset events; Set is a
 * Visual Basic keyword, hence CA1716.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Threading
{
    public interface IEventWaitHandle : IDisposable
    {
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords",
            MessageId = "Set",
            Justification = "We need to map to the method names in EventWaitHandle exactly")]
        bool Set();

        bool Reset();
        void Close();
        bool WaitOne();
        bool WaitOne(int millisecondsTimeout);
        bool WaitOne(TimeSpan timeout);
        bool WaitOne(int millisecondsTimeout,
            bool exitContext);
        bool WaitOne(TimeSpan timeout,
            bool exitContext);
    }
}
