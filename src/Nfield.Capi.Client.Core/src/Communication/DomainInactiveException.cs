/*
 * Serializable exception that SignIn throws when the server reports DomainInactive;
 * AuthenticationHandler maps it to the DomainInactive status and logs the domain name.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DomainInactiveException : Exception
    {
        public DomainInactiveException()
        {
        }

        public DomainInactiveException(string message) : base(message)
        {
        }

        public DomainInactiveException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DomainInactiveException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
