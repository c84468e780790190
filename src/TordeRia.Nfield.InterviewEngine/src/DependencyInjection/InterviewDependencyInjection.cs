/*
 * Sets up the engine's resolver at start-up. It scans for classes marked with BindingAttribute,
 * adds each binding, and runs a class's static init method only when its binding was accepted. It
 * then registers the resolver itself, the collected multiple bindings and the engine's external
 * interfaces. Finally it bootstraps IRequireBootstrap implementations if any were bound. The
 * collection registration must follow the scan that fills it.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TordeRia.Nfield.InterviewEngine.DependencyInjection
{
    internal static class InterviewDependencyInjection
    {
        public static void Initialize(Engine engine)
        {
            var resolver = engine.Resolver;

            var scanner = new ClassScanner();
            scanner.ScanAllClassAttributes<BindingAttribute>((attribute, type) =>
            {
                var wasSuccessfulyAdded = resolver.AddTypeBinding(attribute.TypeToBind, type, attribute.Behavior, attribute.AllowMultipleBindings);
                if (wasSuccessfulyAdded)
                {
                    // A binding rejected by a mode or state attribute also skips its init method,
                    // so nothing that method registers gets added.
                    CheckInitMethod(type, engine.Resolver);
                }
            });

            resolver.AddInstanceBinding<IDependencyResolver>(resolver);

            resolver.RegisterInterfacesWithMultipleBindings();

            engine.RegisterExternalInterfaces();

            //resolving of all IRequireBootstrap should not occur unless they are actually needed
            if (resolver.RequireBootstrapSeen)
            {
                foreach (var instance in resolver.Resolve<IEnumerable<IRequireBootstrap>>())
                {
                    instance.Bootstrap();
                }
            }
        }

        private static void CheckInitMethod(Type type, IDependencyResolver resolver)
        {
            // GetMethods returns public methods only, and SingleOrDefault throws if a class has
            // more than one static method carrying the attribute.
            var initMethod = type.GetMethods().SingleOrDefault(m => m.IsStatic && m.GetCustomAttribute<StaticInitMethodAttribute>() != null);
            if (initMethod != null)
            {
                // A null target is used because the method is static; the resolver is the only
                // argument, so the method must take exactly one parameter that accepts it.
                initMethod.Invoke(null, new object[] { resolver });
            }
        }
    }
}
