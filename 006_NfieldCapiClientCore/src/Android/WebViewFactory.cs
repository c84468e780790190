/*
 * Creates web views for the current activity and registers each new one as the resolver's
 * IWebViewCacheCleaner. An Android WebView is built on the activity context and wrapped together
 * with the UI-thread runner and the resolver.
 */
namespace Nfield.Capi.Client.Core.Android
{
    using System.Diagnostics.CodeAnalysis;
    using global::Android.Webkit;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using Nfield.Capi.Client.Core.Infrastructure;
    using Nfield.Capi.Client.Core.UI;

    [Binding(typeof(IWebViewFactory))]
    internal class WebViewFactory : IWebViewFactory
    {
        private readonly IDependencyResolver _resolver;
        private readonly ICapiClientActivity _activity;

        public WebViewFactory(IDependencyResolver resolver, ICapiClientActivity activity)
        {
            Ensure.ArgumentNotNull(resolver, nameof(resolver));
            Ensure.ArgumentNotNull(activity, nameof(activity));

            _resolver = resolver;
            _activity = activity;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public IWebView Create()
        {
            var webView = new WebViewWrapper(new WebView(_activity.ActivityContext), _resolver.Resolve<IRunOnUiThread>(), _resolver);
            // Replacing existing bindings means the most recently created view is the one resolved
            // for cache cleaning.
            _resolver.AddBindings(new InstanceBinder<IWebViewCacheCleaner>(webView) {ReplaceExistingBindings = true});

            return webView;
        }
    }
}
