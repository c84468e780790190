using System.Collections.Generic;
using System.Threading;

namespace TordeRia.Threading
{
    /// <summary>
    /// Ambient values that flow with the logical call (async flow included); Initialize starts a
    /// fresh store for the current flow.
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

        public static void Initialize()
        {
            Storage.Value = new Dictionary<string, object>();
        }
    }
}
