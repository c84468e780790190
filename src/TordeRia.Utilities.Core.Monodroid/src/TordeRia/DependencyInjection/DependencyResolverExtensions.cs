/*
 * Registers DI bindings by walking an assembly and, recursively, the assemblies it references.
 * Each accepted assembly adds an AssemblyBinder with the requested scopes to the resolver, and its
 * full name is logged and recorded. One shared list of names prevents repeat visits. Both public
 * overloads start with a fresh list; the first one uses BindingScopes.All.
 */
using System.Collections.Generic;
using System.Reflection;
using TordeRia.Logging;

namespace TordeRia.DependencyInjection
{
    public static partial class DependencyResolverExtensions
    {
        public static void RegisterAllAssemblyDependencies(this IDependencyResolver dependencyResolver, Assembly executingAssembly)
        {
            RecursivelyRegisterItemsInDependencyResolver(executingAssembly, new List<string>(), dependencyResolver, BindingScopes.All, true);
        }

        public static void RegisterAllAssemblyDependencies(this IDependencyResolver dependencyResolver, Assembly executingAssembly, BindingScopes scopes)
        {
            RecursivelyRegisterItemsInDependencyResolver(executingAssembly, new List<string>(), dependencyResolver, scopes, true);
        }

        private static void RecursivelyRegisterItemsInDependencyResolver(Assembly assembly,
            ICollection<string> registeredAssemblies, IDependencyResolver dependencyResolver, BindingScopes scopes, bool force)
        {
            // Suppose A references B and C, and both of them reference D. D is then bound on its
            // first visit only, and the second visit returns here.
            if (registeredAssemblies.Contains(assembly.FullName))
            {
                return;
            }
            // Only the entry assembly is forced; referenced assemblies are bound and walked only
            // when their full name starts with "TordeRia" or "Nfield", ignoring case, so framework
            // references are never walked.
            if (!force &&
                !assembly.FullName.StartsWith("TordeRia", System.StringComparison.OrdinalIgnoreCase) &&
                !assembly.FullName.StartsWith("Nfield", System.StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            dependencyResolver.AddBindings(new IBindingProvider[] { new AssemblyBinder(assembly, scopes) });
            // The name is recorded before recursion, so a reference cycle that leads back to this
            // assembly returns at once.
            registeredAssemblies.Add(assembly.FullName);

            Logger.ForContext(typeof(IDependencyResolver)).Information("Registered assembly for DI: {0}", assembly.FullName);
            foreach (var referencedAssembly in assembly.GetReferencedAssemblies())
            {
                // Assembly.Load resolves each reference by name and throws if it cannot be found,
                // which ends the walk.
                RecursivelyRegisterItemsInDependencyResolver(Assembly.Load(referencedAssembly), registeredAssemblies,
                    dependencyResolver, scopes, false);
            }
        }
    }
}
