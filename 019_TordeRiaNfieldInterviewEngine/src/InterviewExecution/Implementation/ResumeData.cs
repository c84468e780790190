namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using TordeRia.DependencyInjection;

    /// <summary>
    /// ResumeData implementation
    /// </summary>
    [Serializable]
    [BindingAttribute(typeof(IResumeData))]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2239:ProvideDeserializationMethodsForOptionalFields")]
    internal class ResumeData : IResumeData
    {
        /// <summary>
        /// OptionalField lets data written without this field still deserialize; the duration then
        /// stays 0.
        /// </summary>
        [OptionalField] private int _interviewDuration;

        /// <summary>
        /// Gets or sets the random numbers.
        /// </summary>
        /// <value>
        /// The random numbers.
        /// </value>
        public int[] RandomNumbers { get; set; }

        /// <summary>
        /// Gets or sets the answers.
        /// </summary>
        /// <value>
        /// The answers.
        /// </value>
        public List<KeyValuePair<string, InterviewData>> Answers { get; set; }

        /// <summary>
        /// Gets or sets the future random numbers.
        /// Used when deserializing from the binary format.
        /// The getter yields the numbers in reverse order.
        /// </summary>
        /// <value>
        /// The random numbers.
        /// </value>
        public IEnumerable<int> FutureRandomNumbers
        {
            // The iterator runs lazily and reads RandomNumbers only when enumerated, so it must be
            // non-null by then. {3, 7, 9} yields 9, 7, 3.
            get
            {
                for (var index = RandomNumbers.Length - 1; index >= 0; index--)
                {
                    yield return RandomNumbers[index];
                }
            }

            set
            {
                // The setter stores in the given order, so setting 1, 2, 3 and then reading yields
                // 3, 2, 1.
                RandomNumbers = new List<int>(value).ToArray();
            }
        }

        /// <summary>
        /// Gets the future answers.
        /// Used when deserializing from the binary format
        /// </summary>
        /// <value>
        /// The answers.
        /// </value>
        public IEnumerable<KeyValuePair<string, InterviewData>> FutureAnswers
        {
            get
            {
                // Lazily enumerated; Answers must be non-null when iteration starts.
                foreach (var answer in Answers)
                {
                    yield return answer;
                }
            }
        }

        /// <summary>
        /// Gets or sets the ID of the last runtime instance in the execution context.
        /// </summary>
        public string LastRuntimeId { get; set; }

        /// <summary>
        /// Gets or sets the interview length.
        /// </summary>
        /// <value>The interview duration.</value>
        public int InterviewDuration
        {
            get
            {
                return _interviewDuration;
            }

            set
            {
                _interviewDuration = value;
            }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns>
        /// Data
        /// </returns>
        public byte[] GetData()
        {
            // Serializes the whole object, including the private duration field, which is why the
            // class is marked Serializable.
            var formatter = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                formatter.Serialize(ms, this);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="data">The data.</param>
        public void SetData(byte[] data)
        {
            // The binder restricts which types the formatter may create while reading the data.
            var formatter = new BinaryFormatter { Binder = new ResumeDataBinder() };
            using (var ms = new MemoryStream(data))
            {
                try
                {
                    var resumeData = formatter.Deserialize(ms) as ResumeData;
                    // A root object of another allowed type is treated like unreadable data and
                    // falls through to the reset below.
                    if (resumeData != null)
                    {
                        Answers = resumeData.Answers;
                        RandomNumbers = resumeData.RandomNumbers;
                        LastRuntimeId = resumeData.LastRuntimeId;
                        InterviewDuration = resumeData.InterviewDuration;
                        return;
                    }
                }
                catch (SerializationException)
                {
                    // Ignored.
                }

                // Reached on a SerializationException or a wrong root type. Answers and random
                // numbers become empty, while LastRuntimeId and InterviewDuration keep their
                // current values. Other exceptions propagate, and a null array throws from the
                // MemoryStream constructor.
                Answers = new List<KeyValuePair<string, InterviewData>>();
                RandomNumbers = new int[0];
            }
        }

        /// <summary>
        /// Limits the types that can be created while reading resume data.
        /// </summary>
        private sealed class ResumeDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // throwOnError is false, so an unresolvable name gives null. That null is rejected
                // with a SerializationException, which SetData catches.
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in resume data: " + typeName);
                }

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, recursively for nested arrays.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                    type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
                {
                    return true;
                }

                // Generic types are allowed only if every type argument is allowed. This covers
                // System.Collections.Generic types from the core library and Nullable. For
                // example, List<KeyValuePair<string, InterviewData>> passes when InterviewData is
                // defined in this assembly.
                if (type.IsGenericType &&
                    ((type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic") ||
                     type.GetGenericTypeDefinition() == typeof(Nullable<>)))
                {
                    return type.GetGenericArguments().All(IsAllowed);
                }

                // Everything else must be defined in this assembly. Non-generic types pass the All
                // check because they have no type arguments.
                return type.Assembly == typeof(ResumeData).Assembly && type.GetGenericArguments().All(IsAllowed);
            }
        }
    }
}
