namespace TordeRia.Nfield.InterviewEngine
{
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Represents data required for resuming an Interview.
    /// </summary>
    public interface IResumeData
    {
        /// <summary>
        /// Random numbers are kept so a resumed interview can reuse the values drawn before.
        /// </summary>
        IEnumerable<int> RandomNumbers { get; set; }

        double Stopwatch3 { get; set; }

        IEnumerable<DateTime> LocalDates { get; set; }

        IEnumerable<int> LocalDateOffsets { get; set; }

        IEnumerable<double> Stopwatch3History { get; set; }

        IEnumerable<LfqList> LfqLists { get; set; }

        IEnumerable<RequestData> RequestData { get; set; }

        [SuppressMessage("Design", "CA1002:Do not expose generic lists", Justification = "Serializing Resume Data requires List.")]
        IEnumerable<AuditLogEntry> AuditLogEntries { get; set; }

        [SuppressMessage("Design", "CA1002:Do not expose generic lists", Justification = "Serializing Resume Data requires List.")]
        IEnumerable<KeyValuePair<string, InterviewData>> FutureAnswers { get; set; }

        string LastRuntimeId { get; set; }

        /// <summary>
        /// Start time and duration travel with resume data, so timing can continue across a resume.
        /// </summary>
        DateTime InterviewStartTime { get; set; }

        int InterviewDuration { get; set; }

        string SurveyId { get; set; }

        string RespondentKey { get; set; }

        SurveyLinkType InterviewType { get; set; }

        /// <summary>
        /// RespondentData has no setter; replace the whole dictionary through SetRespondentData.
        /// </summary>
        IDictionary<string, string[]> RespondentData { get; }

        void SetRespondentData(IDictionary<string, string[]> data);

        /// <summary>
        /// Serializes interview data.
        /// </summary>
        /// <returns>Serialized data as an array of bytes.</returns>
        byte[] Serialize();

        /// <summary>
        /// Deserializes interview data previously stored with Serialize.
        /// </summary>
        /// <param name="data">Serialized data as an array of bytes.</param>
        void Deserialize(byte[] data);
    }
}
