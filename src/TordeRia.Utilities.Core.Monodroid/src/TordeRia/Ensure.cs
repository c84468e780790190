using System;
using System.Globalization;
using System.Linq;

namespace TordeRia
{
    /// <summary>
    /// Argument checks at the top of public members; each throws the standard argument exception
    /// naming the offending parameter.
    /// </summary>
    public static class Ensure
    {
        public static void ArgumentNotNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Null gives ArgumentNullException, an empty string ArgumentException.
        /// </summary>
        public static void ArgumentNotNullOrEmptyString(string argument, string argumentName)
        {
            ArgumentNotNull(argument, argumentName);
            if (argument.Length == 0)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "The argument '{0}' must not be an empty string.", argumentName),
                    argumentName);
            }
        }

        /// <summary>
        /// Throws NotSupportedException unless the parameter's type is one of the supported types
        /// (or derives from one).
        /// </summary>
        public static void ParameterTypeIsSupported(Type parameterType, params Type[] supportedTypes)
        {
            ArgumentNotNull(parameterType, "parameterType");
            ArgumentNotNull(supportedTypes, "supportedTypes");

            if (!supportedTypes.Any(supported => supported.IsAssignableFrom(parameterType)))
            {
                throw new NotSupportedException(
                    string.Format(CultureInfo.InvariantCulture, "Parameter type '{0}' is not supported.", parameterType.FullName));
            }
        }
    }
}
