/*
 * Registration exception for a type that refuses a second registration. The type-taking
 * constructor builds the message and passes the type to the base class, which keeps it as
 * TypeToRegister.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    [Serializable]
    public class MultipleTypeRegistrationException : TypeRegistrationException
    {
        private static string CreateExceptionMessage(Type type)
        {
            // A null type prints as <null>. For typeof(string) the message reads: Could not
            // register type 'System.String', it does not allow multiple registrations.
            var typeName = (type != null) ? type.FullName : "<null>";
            return string.Format(
                CultureInfo.InvariantCulture,
                "Could not register type '{0}', it does not allow multiple registrations.",
                typeName);
        }

        public MultipleTypeRegistrationException(Type typeToRegister)
            : base(typeToRegister, CreateExceptionMessage(typeToRegister))
        {
        }

        public MultipleTypeRegistrationException()
        {
        }

        public MultipleTypeRegistrationException(string message)
            : base(message)
        {
        }

        public MultipleTypeRegistrationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MultipleTypeRegistrationException(
            SerializationInfo info, 
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
