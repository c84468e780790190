using System;
using System.Runtime.Serialization;

namespace Nfield.DataMap
{
    /// <summary>
    /// The engines own exception type, should be used for all 'expected exceptions'. For example if an
    /// exception is expected to occur in a normal situation. 
    /// </summary>
    [Serializable()]
#pragma warning disable 1591
    public class EngineException : Exception
    {
        /// <summary>
        /// Thrown for conditions expected in normal use, such as a filter naming a code the
        /// variable does not have.
        /// </summary>
        public EngineException()
        {
        }

        public EngineException(string message) : base(message)
        {
        }

        public EngineException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, kept so the type can cross serialization boundaries.
        /// </summary>
        protected EngineException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
