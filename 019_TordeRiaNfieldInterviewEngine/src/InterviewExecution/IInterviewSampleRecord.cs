using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// A representation of a sample record.
    /// </summary>
    internal interface IInterviewSampleRecord
    {
        /// <summary>
        /// Number of the interview this sample record belongs to.
        /// </summary>
        int InterviewNumber { get; }

        /// <summary>
        /// True if this is a test record.
        /// </summary>
        bool IsTestRecord { get; }

        /// <summary>
        /// The sample record. This is exposed as key-value pairs.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> Record { get; }

        /// <summary>
        /// The language of this record.
        /// </summary>
        string Language { get; }

        /// <summary>
        /// Prepares the record before it is used.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Updates the record
        /// </summary>
        void Update();

        /// <summary>
        /// Initializes variables with sample record values
        /// </summary>
        void InitializeVariables(string language);
    }
}
