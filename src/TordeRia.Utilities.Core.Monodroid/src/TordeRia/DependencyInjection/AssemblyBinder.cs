using System;
using System.Reflection;
using TordeRia.Reflection;

namespace TordeRia.DependencyInjection
{
    /// <summary>
    /// Binds every class of an assembly that carries [Binding]. A class is bound when its
    /// attribute's Scope holds every scope this binder loads, so classes declared for one scope
    /// only stay out of an All load.
    /// </summary>
    public class AssemblyBinder : IBindingProvider
    {
        private readonly Assembly _assembly;

        public AssemblyBinder(Assembly assembly)
            : this(assembly, BindingScopes.All)
        {
        }

        public AssemblyBinder(Assembly assembly, BindingScopes scope)
        {
            Ensure.ArgumentNotNull(assembly, "assembly");
            _assembly = assembly;
            Scope = scope;
        }

        public string Name
        {
            get { return _assembly.GetName().Name; }
        }

        public BindingScopes Scope { get; private set; }

        public void LoadBindings(ISpecificBinder binder)
        {
            Ensure.ArgumentNotNull(binder, "binder");

            new AssemblyScanner().ScanAllClassAttributes<BindingAttribute>(_assembly, (attribute, type) =>
            {
                if ((attribute.Scope & Scope) != Scope)
                {
                    return;
                }

                binder.Bind(attribute.TypeToBind, type, attribute.Behavior, attribute.AllowMultipleBindings);
            });
        }
    }
}
