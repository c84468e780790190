/*
 * Lets callers get back a wrapped platform object as a requested type.
 */
namespace Nfield.Capi.Client.Core.AndroidWrap
{
    public interface INativeObjectWrapper
    {
        T GetNativeObject<T>() where T : class;
    }
}
