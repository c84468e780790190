/*
 * Forms WebView renderer whose native Android WebView is built by the base renderer and then set
 * so media can play without a user gesture first.
 */
namespace Nfield.Capi.Client
{
    using Android.Content;
    using Android.Webkit;
    using Xamarin.Forms.Platform.Android;

    public class CapiWebViewRender : WebViewRenderer
    {
        public CapiWebViewRender(Context context)
            : base(context)
        {
        }

        protected override WebView CreateNativeControl()
        {
            var webView = base.CreateNativeControl();
            webView.Settings.MediaPlaybackRequiresUserGesture = false;

            return webView;
        }
    }
}
