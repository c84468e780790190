/*
 * Serializable exception for a full disk; deriving from IOException lets handlers written for
 * IOException catch it too, and its constructors follow the standard exception pattern.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Nfield.Capi.Client.Core.Communication
{
    [Serializable]
    public class DiskFullException : IOException
    {
        public DiskFullException()
        {
        }

        public DiskFullException(string message) : base(message)
        {
        }

        public DiskFullException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DiskFullException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
