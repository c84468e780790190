/*
 * Serializable exception type with the standard constructor set. The protected serialization
 * constructor lets an instance be rebuilt when it is deserialized, so it must stay if the
 * exception crosses a serialization boundary.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class EncryptionKeyInvalidException : Exception
    {
        public EncryptionKeyInvalidException()
            : base()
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

        protected EncryptionKeyInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
