/*
 * Builds Android-native HTTP handlers with the cookie and redirect choices the caller passes and
 * this object's timeouts.
 */
using System.Net;
using Nfield.Capi.Client.Core.Communication;
using TordeRia.DependencyInjection;
using Serilog;
using Xamarin.Android.Net;

namespace Nfield.Capi.Client.Utilities
{
    [Binding(typeof(IClientHandler), Behavior = BindingBehavior.Singleton)]
    public class ClientHandlerAndroid : IClientHandler
    {
        private ILogger _logger;

        public int ConnectTimeout { get; set; } = 45 * 1000; // 45 seconds

        public int ReadTimeout { get; set; } = 5 * 60 * 1000; // 5 minutes

        public ClientHandlerAndroid()
        {
            // The logger is resolved at construction, so the dependency resolver must be ready
            // before this singleton is first created.
            _logger = DependencyResolverProvider.Current.Resolve<ILogger>().ForContext(GetType());
        }

        public HttpClientHandler CreateHttpClientHandler(bool useCookies, bool allowAutoRedirect, CookieContainer cookieContainer)
        {
            _logger.Debug($"Creating HttpClientHandler useCookies:{useCookies} allowAutoRedirect:{allowAutoRedirect} cookieContainer:{cookieContainer} ConnectTimeout:{ConnectTimeout} ReadTimeout:{ReadTimeout}");
            var handler = new AndroidClientHandler {UseCookies = useCookies, AllowAutoRedirect = allowAutoRedirect, CookieContainer = cookieContainer};
            // The timeouts are held in milliseconds and turned into TimeSpans here: the defaults
            // are 45,000 ms and 300,000 ms. Each call builds a new handler, so later changes to
            // the timeouts affect only handlers created afterward.
            handler.ConnectTimeout = TimeSpan.FromMilliseconds(ConnectTimeout);
            handler.ReadTimeout = TimeSpan.FromMilliseconds(ReadTimeout);
            return handler;
        }
    }
}
