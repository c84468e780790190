using System.Linq;
using System.Reflection;

namespace Nfield.DataMap.Extensions
{
    public static class MemberInfoExtensions
    {
        /// <summary>
        /// Gets the first attribute or default value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">The type.</param>
        /// <returns>Returns the first attribute or the default value</returns>
        public static T GetFirstAttributeOrDefault<T>(this MemberInfo type) where T: System.Attribute
        {
            // Attributes inherited from a base are ignored, and null comes back when there is
            // none.
            var attribute = type.GetCustomAttributes(typeof(T), false).Cast<T>().FirstOrDefault();
            return attribute;
        }
    }
}
