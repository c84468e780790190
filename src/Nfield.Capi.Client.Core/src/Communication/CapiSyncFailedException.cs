/*
 * Declares a serializable exception for failed synchronization with the usual message,
 * inner-exception and deserialization constructors; the parameterless one keeps the default
 * message.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class CapiSyncFailedException : Exception
    {
        public CapiSyncFailedException()
        {
        }

        public CapiSyncFailedException(string message) : base(message)
        {
        }

        public CapiSyncFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected CapiSyncFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
