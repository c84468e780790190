/*
 * Exception that marks an encryption key as invalid. It has the usual constructors for no message,
 * a message, and a message with an inner exception, plus the protected one that rebuilds it during
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    [Serializable]
    public class EncryptionKeyInvalidException : Exception
    {
        public EncryptionKeyInvalidException()
        {
        }

        public EncryptionKeyInvalidException(string message)
            : base(message)
        {
        }

        public EncryptionKeyInvalidException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected EncryptionKeyInvalidException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
