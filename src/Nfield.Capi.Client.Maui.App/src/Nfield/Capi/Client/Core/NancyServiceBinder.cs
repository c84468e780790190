/*
 * An Android binder that hands a bound client the service instance it wraps, together with a
 * FreshStart flag that starts true and can be changed by callers.
 */
namespace Nfield.Capi.Client.Core
{
    using global::Android.OS;

    using Nfield.Capi.Client.Core.Infrastructure;

    public class NancyServiceBinder : Binder
    {
        private readonly INancyService _service;

        public NancyServiceBinder(INancyService service)
        {
            _service = service;
            FreshStart = true;
        }

        public INancyService Service
        {
            get
            {
                return _service;
            }
        }

        public bool FreshStart { get; set; }
    }
}
