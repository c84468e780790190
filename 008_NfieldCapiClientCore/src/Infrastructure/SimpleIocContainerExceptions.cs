/*
 * Defines the exceptions the container throws when a type cannot be registered.
 * TypeRegistrationException builds an invariant-culture message from the type's full name, or
 * "<null>" for a null type, and keeps that type in TypeToRegister.
 * MultipleTypeRegistrationException derives from it and follows the same path with a message
 * saying the type does not allow multiple registrations. Both are [Serializable] and provide the
 * usual message, inner-exception and serialization constructors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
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
            // A null type still yields a readable message instead of a NullReferenceException.
            string typeFullName = type == null ? "<null>" : type.FullName;

            return string.Format(
                CultureInfo.InvariantCulture, "Could not register type '{0}'.", typeFullName);
        }

        public TypeRegistrationException()
        {
        }

        public TypeRegistrationException(Type typeToRegister)
            :this(typeToRegister, CreateExceptionMessage(typeToRegister))
        {
        }

        public TypeRegistrationException(Type typeToRegister, string message)
            : base(message)
        {
            // TypeToRegister is set only by this constructor and the ones that chain to it; every
            // other constructor leaves it null.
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

        [SuppressMessage("Microsoft.Security",
            "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        [SuppressMessage("Microsoft.Security", "CA2134:MethodsMustOverrideWithConsistentTransparencyFxCopRule")]
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the base exception data goes into info and the deserialization constructor
            // reads nothing extra, so TypeToRegister is null after a round trip.
            base.GetObjectData(info, context);
        }

        protected TypeRegistrationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Because it is protected, only subclasses can read which type failed to register.
        /// </summary>
        protected Type TypeToRegister { get; private set; }
    }

    [Serializable]
    public class MultipleTypeRegistrationException : TypeRegistrationException
    {
        private static string CreateExceptionMessage(Type type)
        {
            string typeFullName = type == null ? "<null>" : type.FullName;

            return string.Format(
                CultureInfo.InvariantCulture, 
                "Could not register type '{0}', it does not allow multiple registrations.", typeFullName);
        }

        /// <summary>
        /// SingleRegistrationCollection.Add throws this when a second registration arrives for a
        /// key that allows only one.
        /// </summary>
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


        protected MultipleTypeRegistrationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
