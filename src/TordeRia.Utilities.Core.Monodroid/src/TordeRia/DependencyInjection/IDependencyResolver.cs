/*
 * Declares a resolver that is first given binding providers through AddBindings, which returns a
 * resolver so calls can chain, and is then queried for instances. A lookup can name the target by
 * the generic T alone or by a runtime Type, optionally with a string key. The WithInjected forms
 * also pass named values, either one name and value or an IDictionary of them. ResolveAll returns
 * sequences, and TryResolve offers the generic and Type lookups under a separate name.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.DependencyInjection
{
    public interface IDependencyResolver
    {
        IDependencyResolver AddBindings(params IBindingProvider[] providers);

        /// <summary>
        /// CA1004 is suppressed here and on the similar overloads below because T appears only in
        /// the return type, so every caller must write the type argument explicitly, as in
        /// Resolve&lt;IFoo&gt;().
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        T Resolve<T>() where T : class;
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        T Resolve<T>(string key) where T : class;
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        T Resolve<T>(System.Type type) where T : class;
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        T Resolve<T>(System.Type type, string key) where T : class;

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        T ResolveWithInjectedArgument<T>(string argument, object value) where T : class;

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        T ResolveWithInjectedArguments<T>(System.Collections.IDictionary arguments) where T : class;

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        T ResolveWithInjectedArgument<T>(System.Type type, string argument, object value) where T : class;

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        T ResolveWithInjectedArguments<T>(System.Type type, System.Collections.IDictionary arguments) where T : class;

        System.Collections.Generic.IEnumerable<T> ResolveAll<T>() where T : class;
        /// <summary>
        /// The Type-based overloads return IEnumerable&lt;object&gt; because the element type is
        /// known only at run time.
        /// </summary>
        System.Collections.Generic.IEnumerable<object> ResolveAll(System.Type type);

        System.Collections.Generic.IEnumerable<T> ResolveAll<T>(string key) where T : class;
        System.Collections.Generic.IEnumerable<object> ResolveAll(System.Type type, string key);

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        T TryResolve<T>() where T : class;
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        T TryResolve<T>(System.Type type) where T : class;
    }
}
