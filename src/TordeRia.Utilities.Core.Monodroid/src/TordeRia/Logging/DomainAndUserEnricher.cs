/*
 * Adds DomainPublicId, DomainName, DomainId and UserId properties to each Serilog event. Each
 * value comes from the current thread principal's claims and, when that is empty, from the ambient
 * call-context storage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using TordeRia.Threading;
using Serilog.Core;
using Serilog.Events;

namespace TordeRia.Logging
{
    [SuppressMessage("Microsoft.Security", "CA2146:TypesMustBeAtLeastAsCriticalAsBaseTypesFxCopRule")]
    internal sealed class DomainAndUserEnricher : ILogEventEnricher
    {
        private const string DomainPublicId = "DomainPublicId";
        private const string DomainName = "DomainName";
        private const string DomainId = "DomainId";
        private const string UserId = "UserId";

        [SuppressMessage("Microsoft.Security", "CA2134:MethodsMustOverrideWithConsistentTransparencyFxCopRule")]
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            Ensure.ArgumentNotNull(logEvent, "logEvent");
            Ensure.ArgumentNotNull(propertyFactory, "propertyFactory");

            // Each property falls back on its own: if the claims hold DomainId but not UserId,
            // DomainId comes from the claim and UserId from the call context.
            var domainPublicId = GetClaimValue(DomainPublicId);
            var domainName = GetClaimValue(DomainName);
            var domainId = GetClaimValue(DomainId);
            var userId = GetClaimValue(UserId);

            if (string.IsNullOrEmpty(domainPublicId))
            {
                domainPublicId = GetValueFromCallContext(DomainPublicId);
            }

            if (string.IsNullOrEmpty(domainName))
            {
                domainName = GetValueFromCallContext(DomainName);
            }

            if (string.IsNullOrEmpty(domainId))
            {
                domainId = GetValueFromCallContext(DomainId);
            }

            if (string.IsNullOrEmpty(userId))
            {
                userId = GetValueFromCallContext(UserId);
            }

            // All four properties are always written, as empty strings when neither source has a
            // value, and they overwrite any same-named property already on the event.
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty(DomainPublicId, domainPublicId));
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty(DomainName, domainName));
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty(DomainId, domainId));
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty(UserId, userId));
        }

        private static string GetClaimValue(string claimType)
        {
            // Unlike NfieldIdentity, this reads claims without checking IsAuthenticated, and the
            // cast requires the current identity to be a ClaimsIdentity.
            var claim = 
                ((ClaimsIdentity)Thread.CurrentPrincipal.Identity).Claims.FirstOrDefault(x => x.Type == claimType);

            return claim?.Value ?? string.Empty;
        }

        private static string GetValueFromCallContext(string key)
        {
            // Until the call context is initialized the ambient storage is not consulted, and
            // every key reads as empty.
            if (!CallContextInitializer.IsInitialized)
            {
                return string.Empty;
            }

            object result;
            if (CallContextInitializer.AmbientStorage.TryGetValue(key, out result))
            {
                // Values stored under these keys must be strings; the cast does not convert other
                // types.
                return (string)result;
            }

            return string.Empty;
        }
    }
}
