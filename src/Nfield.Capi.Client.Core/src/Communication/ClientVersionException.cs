/*
 * Serializable exception that ClientSessionExtensions.SignIn throws when the server reports
 * VersionTooLow; AuthenticationHandler turns it into the VersionTooLow sign-in status.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ClientVersionException : Exception
    {
        public ClientVersionException()
        {
        }

        public ClientVersionException(string message) : base(message)
        {
        }

        public ClientVersionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ClientVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
