using System.Collections.Generic;
using System.Threading;

namespace TordeRia.Threading
{
    /// <summary>
    /// Ambient values that flow with the logical call (async flow included); until a store is set
    /// for the current flow, IsInitialized is false.
    /// </summary>
    public static class CallContextInitializer
    {
        private static readonly AsyncLocal<IDictionary<string, object>> Storage = new AsyncLocal<IDictionary<string, object>>();

        public static bool IsInitialized
        {
            get { return Storage.Value != null; }
        }

        public static IDictionary<string, object> AmbientStorage
        {
            get { return Storage.Value; }
        }
    }
}
