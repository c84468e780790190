/*
 * Declares two serializable exception types that add no fields of their own and carry only a
 * message and an optional inner exception, so callers can tell the two failures apart by catching
 * on type.
 */
using System;
using System.Runtime.Serialization;

namespace Obdetec.Capi.Client.Core.Infrastructure
{
    [Serializable]
    public class ServerCommunicationException : Exception
    {
        public ServerCommunicationException()
        {
        }

        public ServerCommunicationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The inner exception is exposed through InnerException, which keeps the underlying cause
        /// when rethrowing.
        /// </summary>
        public ServerCommunicationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data; it is protected so derived types can chain
        /// to it.
        /// </summary>
        protected ServerCommunicationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class ServerAuthenticationRequiredException : Exception
    {
        public ServerAuthenticationRequiredException()
        {
        }

        public ServerAuthenticationRequiredException(string message)
            : base(message)
        {
        }

        public ServerAuthenticationRequiredException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Same deserialization hook as above; [Serializable] alone does not restore an exception
        /// without it.
        /// </summary>
        protected ServerAuthenticationRequiredException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
