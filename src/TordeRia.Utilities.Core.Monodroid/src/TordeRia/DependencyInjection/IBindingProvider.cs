/*
 * Named, scoped source of bindings that loads them into a given binder.
 */
namespace TordeRia.DependencyInjection
{
	public interface IBindingProvider
	{
        void LoadBindings(ISpecificBinder binder);
        string Name { get; }
        BindingScopes Scope { get; }
	}
}
