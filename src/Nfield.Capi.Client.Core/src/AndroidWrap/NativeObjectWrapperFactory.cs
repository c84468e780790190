/*
 * A singleton factory whose Create wraps any argument in a new NativeObjectWrapper; T plays no
 * part in the result.
 */
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.AndroidWrap
{
    [Binding(typeof(INativeObjectWrapperFactory), Behavior = BindingBehavior.Singleton)]
    public class NativeObjectWrapperFactory : INativeObjectWrapperFactory
    {
        public INativeObjectWrapper Create<T>(T nativeObject)
        {
            return new NativeObjectWrapper(nativeObject);
        }
    }
}
