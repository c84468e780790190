/*
 * Builds an INativeObjectWrapper around any given object of type T.
 */
namespace Nfield.Capi.Client.Core.AndroidWrap
{
    public interface INativeObjectWrapperFactory
    {
        INativeObjectWrapper Create<T>(T nativeObject);
    }
}
