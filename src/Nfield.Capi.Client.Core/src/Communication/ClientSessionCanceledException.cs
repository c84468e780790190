/*
 * Declares the exception ClientSession throws when a request follows Cancel; its parameterless
 * constructor supplies a fixed message, and the protected constructor supports deserialization.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ClientSessionCanceledException : Exception
    {
        public ClientSessionCanceledException() : base("Sync session was cancelled")
        {
        }

        public ClientSessionCanceledException(string message) : base(message)
        {
        }

        public ClientSessionCanceledException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ClientSessionCanceledException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
