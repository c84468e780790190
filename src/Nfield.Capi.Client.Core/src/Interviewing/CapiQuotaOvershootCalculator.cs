/*
 * Answers whether a survey's quota is overshot for one sample record. It gets a quota loader from
 * the factory, loads the quota tree and passes that tree to the shared overshoot helper. It
 * derives from MarshalByRefObject so it can be called across AppDomain boundaries.
 */
using System;
using System.Collections.Generic;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.Core.Shared.Quota;
using TordeRia.Nfield.Quota;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(ICapiQuotaOvershootCalculator), Behavior = BindingBehavior.Singleton)]
    public class CapiQuotaOvershootCalculator : MarshalByRefObject, ICapiQuotaOvershootCalculator
    {
        private readonly IQuotaLoaderFactory _quotaLoaderFactory;

        public CapiQuotaOvershootCalculator(IQuotaLoaderFactory quotaLoaderFactory)
        {
            Ensure.ArgumentNotNull(quotaLoaderFactory, "quotaLoaderFactory");
            _quotaLoaderFactory = quotaLoaderFactory;
        }

        public bool HasOvershoot(string surveyId, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            // A new loader is created on every call, so this singleton keeps no quota state of its
            // own between calls.
            var quotaLoader = _quotaLoaderFactory.Create();
            return QuotaOvershootHelper.HasOvershoot(quotaLoader.Load(surveyId, sampleRecord));
        }

        /// <summary>
        /// In .NET remoting, a null lease means the lease never expires, so a remote proxy to this
        /// object does not time out.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
