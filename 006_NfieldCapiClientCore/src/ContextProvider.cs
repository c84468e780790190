/*
 * Holds the current page's parameters as a JSON object. Reading before any value is set, or after
 * setting null, returns a new empty object each time, so changes made to that object are not kept.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Providers;

namespace Nfield.Capi.Client.Core
{
    public class ContextProvider : IContextProvider
    {
        private JObject _currentPageParameters;

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public JObject CurrentPageParameters
        {
            get => _currentPageParameters ?? new JObject();
            set => _currentPageParameters = value;
        }
    }
}
