using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Base exception type of the engine; thrown, for example, when a factory is used before
    /// Initialize.
    /// </summary>
    [PublicAPI]
    [Serializable]
    public class OdinException : Exception
    {
        public OdinException() { }

        public OdinException(string message) : base(message) {}

        public OdinException(string message, Exception innerException) : base(message, innerException) {}

        /// <summary>
        /// The serialization constructor lets the exception cross serialization boundaries,
        /// together with the Serializable attribute.
        /// </summary>
        protected OdinException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) {}
    }

    /// <summary>
    /// Exception thrown when engine believes there is a risk of an infinite loop.
    /// </summary>
    [PublicAPI]
    [Serializable]
    public class EngineInfiniteLoopException : Exception
    {
        public EngineInfiniteLoopException() { }

        public EngineInfiniteLoopException(string message) : base(message) { }

        public EngineInfiniteLoopException(string message, Exception innerException) : base(message, innerException) { }

        protected EngineInfiniteLoopException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
    }

    /// <summary>
    /// Exception if a threshold in a performance meter is exceeded.
    /// </summary>    
    [PublicAPI]
    [Serializable]
    public class ExceededMetricThresholdException : Exception
    {
        /// <summary>
        /// Name of metric that caused exception
        /// </summary>
        public string Metric { get; set; }
        
        /// <summary>
        /// Amount of items processed before failure (according to metric)
        /// </summary>
        public int Amount { get; set; }
        
        /// <summary>
        /// Elapsed time in metric until exception is thrown
        /// </summary>
        public TimeSpan Elapsed { get; set; }

        public ExceededMetricThresholdException() { }

        public ExceededMetricThresholdException(string message, string metric, int amount, TimeSpan elapsed) : base(message)
        {
            Metric = metric;
            Amount = amount;
            Elapsed = elapsed;
        }

        public ExceededMetricThresholdException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Only the message-and-metric constructor sets Metric, Amount and Elapsed. The other
        /// constructors, including deserialization, leave them at their default values.
        /// </summary>
        protected ExceededMetricThresholdException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
    }

}
