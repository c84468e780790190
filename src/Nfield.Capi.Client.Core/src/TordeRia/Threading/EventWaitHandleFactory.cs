/*
 * Adapts EventWaitHandle to IEventWaitHandle and provides a singleton factory for manual-reset and
 * auto-reset handles. A SleepHelper maps ISleep to Thread.Sleep. The adapter gets WaitOne, Close
 * and Dispose from its base class, and implements only Set and Reset explicitly.
 */
using System.Threading;
using TordeRia.DependencyInjection;

namespace TordeRia.Threading
{
    class EventWaitHandleAdapter : EventWaitHandle, IEventWaitHandle
    {
        public EventWaitHandleAdapter(bool initialState, EventResetMode mode)
            : base(initialState, mode)
        {

        }

        bool IEventWaitHandle.Set()
        {
            // Forwards to the inherited EventWaitHandle.Set.
            return this.Set();
        }

        bool IEventWaitHandle.Reset()
        {
            return this.Reset();
        }
    }

    [Binding(typeof(IEventWaitHandleFactory), Behavior = BindingBehavior.Singleton)]
    class EventWaitHandleFactory : IEventWaitHandleFactory
    {
        public IEventWaitHandle CreateManualResetEvent(bool initialState)
        {
            // A manual-reset handle stays signaled, releasing every waiter, until Reset is called.
            return new EventWaitHandleAdapter(initialState, EventResetMode.ManualReset);
        }

        public IEventWaitHandle CreateAutoResetEvent(bool initialState)
        {
            // An auto-reset handle releases one waiter and then returns to unsignaled by itself.
            return new EventWaitHandleAdapter(initialState, EventResetMode.AutoReset);
        }
    }

    [Binding(typeof(ISleep), Behavior = BindingBehavior.Singleton)]
    class SleepHelper : ISleep
    {
        public void Sleep(int milliseconds)
        {
            // Blocks the current thread for the given number of milliseconds.
            Thread.Sleep(milliseconds);
        }
    }
}
