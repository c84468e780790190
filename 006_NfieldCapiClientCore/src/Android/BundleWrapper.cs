/*
 * Exposes an Android Bundle through IBundle, forwarding each string, boolean and byte-array read
 * or write straight to the wrapped bundle, so writes land in the caller's original bundle.
 * NativeObject returns that same bundle for code that needs the platform type.
 */
namespace Nfield.Capi.Client.Core.Android
{
    using global::Android.OS;
    using TordeRia.DependencyInjection;

    [Binding(typeof(IBundle))]
    public class BundleWrapper : IBundle
    {
        private readonly Bundle _bundle;

        public BundleWrapper(Bundle bundle)
        {
            _bundle = bundle;
        }

        public string GetString(string key)
        {
            return _bundle.GetString(key);
        }

        public bool GetBoolean(string key)
        {
            return _bundle.GetBoolean(key);
        }

        public byte[] GetByteArray(string key)
        {
            return _bundle.GetByteArray(key);
        }

        public void PutString(string key, string value)
        {
            _bundle.PutString(key, value);
        }

        public void PutBoolean(string key, bool value)
        {
            _bundle.PutBoolean(key, value);
        }

        public void PutByteArray(string key, byte[] value)
        {
            _bundle.PutByteArray(key, value);
        }

        public Java.Lang.Object NativeObject => _bundle;
    }
}
