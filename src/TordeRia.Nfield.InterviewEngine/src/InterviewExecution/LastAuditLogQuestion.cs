using System;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// Holds the runtime id, type and variable of the question last written to the audit log.
    /// </summary>
    [Serializable]
    public class LastAuditLogQuestion
    {
        /// <summary>
        /// Gets or sets the LastRuntimeId.
        /// </summary>
        public string LastRuntimeId { get; set; }

        /// <summary>
        /// Gets or sets the LastQuestionType.
        /// </summary>
        public string LastQuestionType { get; set; }

        /// <summary>
        /// Gets or sets the QuestionVariable.
        /// </summary>
        public string QuestionVariable { get; set; }
    }
}
