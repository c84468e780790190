/*
 * Holds the current page parameters as a read-write Json.NET JObject.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Providers
{
    public interface IContextProvider
    {
        /// <summary>
        /// CA2227 is suppressed so the whole JObject can be replaced through the setter.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        JObject CurrentPageParameters { get; set; }
    }
}
