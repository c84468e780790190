/*
 * Forwards the web view's navigation events to an IRespondToPageEvents handler and stops a
 * performance measurement when an interview page finishes loading. After the handler is notified,
 * loading decisions and finish handling remain with the base WebViewClient.
 */
namespace Nfield.Capi.Client.Core.Android
{
    using global::Android.Webkit;
    using TordeRia;
    using TordeRia.Counters;
    using TordeRia.DependencyInjection;
    using Nfield.Capi.Client.Core.ClientData;

    [Binding(typeof(WebViewClient))]
    public class CapiWebViewClient : global::Android.Webkit.WebViewClient
    {
        private readonly IRespondToPageEvents _pageEventsResponder;
        private readonly IPerformanceMeter _performanceMeter;
        
        public CapiWebViewClient(
            IRespondToPageEvents pageEventsResponder,
            IPerformanceMeter performanceMeter
            )
        {
            Ensure.ArgumentNotNull(performanceMeter, nameof(performanceMeter));
            _pageEventsResponder = pageEventsResponder;
            _performanceMeter = performanceMeter;
        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            // Only interview pages halt the meter; other pages finishing do not end the
            // measurement.
            if (ScreensUrls.IsInterviewUrl(url))
            {
                _performanceMeter.Halt();
            }

            _pageEventsResponder.PageLoaded(url);
            base.OnPageFinished(view, url);
        }

        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
        {
            // The responder hears about the navigation before the base class decides whether the
            // web view loads it.
            _pageEventsResponder.PageLoading(url);
            return base.ShouldOverrideUrlLoading(view, url);
        }
    }
}
