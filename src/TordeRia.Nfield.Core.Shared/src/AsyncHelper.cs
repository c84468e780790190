using System;
using System.Threading.Tasks;

namespace TordeRia.Nfield
{
    /// <summary>
    /// Runs an async method to completion from synchronous code. The task starts on the thread
    /// pool, so a caller holding a UI synchronization context does not deadlock on it.
    /// </summary>
    public static class AsyncHelper
    {
        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            Ensure.ArgumentNotNull(func, "func");
            return Task.Run(func).GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            Ensure.ArgumentNotNull(func, "func");
            Task.Run(func).GetAwaiter().GetResult();
        }
    }
}
