/*
 * Wraps an Android Intent behind IIntent, rejects a null intent at construction and forwards
 * extras to it. SetPathAndType parses the path string as an Android Uri and sets data and type
 * together; subclasses reach the raw intent through the protected Intent property.
 */
namespace Nfield.Capi.Client.Core.Android
{
    using global::Android.Content;
    using TordeRia;

    public class IntentWrapper : IIntent
    {
        private readonly Intent _intent;

        protected Intent Intent => _intent;

        public IntentWrapper(Intent intent)
        {
            Ensure.ArgumentNotNull(intent, "intent");
            _intent = intent;
        }

        public Java.Lang.Object NativeObject => _intent;

        public void SetPathAndType(string path, string type)
        {
            _intent.SetDataAndType(global::Android.Net.Uri.Parse(path), type);
        }

        public void PutExtra(string name, bool value)
        {
            _intent.PutExtra(name, value);
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return _intent.GetBooleanExtra(name, defaultValue);
        }

        public string GetStringExtra(string name)
        {
            return _intent.GetStringExtra(name);
        }
    }
}
