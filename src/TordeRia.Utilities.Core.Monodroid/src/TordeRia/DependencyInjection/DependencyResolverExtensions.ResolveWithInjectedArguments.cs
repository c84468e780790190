/*
 * Resolves T after turning an arguments object into a property dictionary whose keys start
 * lowercase, so a property Name becomes key "name". Null arguments give an empty dictionary.
 */
using TordeRia.DependencyInjection;

namespace TordeRia.DependencyInjection
{
    public static partial class DependencyResolverExtensions
    {
        public static T ResolveWithInjectedArguments<T>(this IDependencyResolver dependencyResolver, object arguments) where T : class
        {
            Ensure.ArgumentNotNull(dependencyResolver, nameof(dependencyResolver));
            var transformedArguments = arguments.ToPropertyDictionary(PropertyNameConversionOption.ToLowercaseFirstLetter);
            return dependencyResolver.ResolveWithInjectedArguments<T>(transformedArguments);
        }
    }
}
