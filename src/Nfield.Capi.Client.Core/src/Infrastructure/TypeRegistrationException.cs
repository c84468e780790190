/*
 * Base exception for failed type registrations, derived from InvalidOperationException.
 * Constructors taking a Type record it in TypeToRegister, and when no message is given they build
 * one from the type name. The message-only constructors leave TypeToRegister null.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    [Serializable]
    public class TypeRegistrationException : InvalidOperationException
    {
        private static string CreateExceptionMessage(Type type)
        {
            // For typeof(int) this yields: Could not register type 'System.Int32'.
            var typeName = (type != null) ? type.FullName : "<null>";
            return string.Format(
                CultureInfo.InvariantCulture,
                "Could not register type '{0}'.",
                typeName);
        }

        public TypeRegistrationException()
        {
        }

        public TypeRegistrationException(Type typeToRegister)
            : this(typeToRegister, CreateExceptionMessage(typeToRegister))
        {
        }

        public TypeRegistrationException(Type typeToRegister, string message)
            : base(message)
        {
            this.TypeToRegister = typeToRegister;
        }

        public TypeRegistrationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public TypeRegistrationException(string message)
            : base(message)
        {
        }

        [SecurityCritical]
        public override void GetObjectData(
            SerializationInfo info, 
            StreamingContext context)
        {
            // Only base data is written. TypeToRegister is not stored and the serialization
            // constructor does not set it, so it is null after deserialization.
            base.GetObjectData(info, context);
        }

        protected TypeRegistrationException(
            SerializationInfo info, 
            StreamingContext context)
            : base(info, context)
        {
        }

        protected Type TypeToRegister { get; private set; }
    }
}
