/*
 * Holds one object and returns it as the reference type a caller asks for.
 */
namespace Nfield.Capi.Client.Core.AndroidWrap
{
    public class NativeObjectWrapper : INativeObjectWrapper
    {
        private readonly object _nativeObject;

        public NativeObjectWrapper(object nativeObject)
        {
            _nativeObject = nativeObject;
        }

        public T GetNativeObject<T>() where T : class
        {
            // A type mismatch gives null instead of throwing.
            return _nativeObject as T;
        }
    }
}
