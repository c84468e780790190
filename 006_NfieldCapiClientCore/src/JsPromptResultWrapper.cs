/*
 * Adapts Android WebView's JsPromptResult to IJsPromptResult so prompt handling can confirm
 * answers without using the Android type.
 */
using Android.Webkit;

namespace Nfield.Capi.Client.Core
{
    public class JsPromptResultWrapper : IJsPromptResult
    {
        private readonly JsPromptResult _promptResult;

        public JsPromptResultWrapper(JsPromptResult promptResult)
        {
            _promptResult = promptResult;
        }

        public void Confirm(string result)
        {
            _promptResult.Confirm(result);
        }
    }
}
