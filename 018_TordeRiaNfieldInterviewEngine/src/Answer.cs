using System;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Contains a string representation of an answer given for a specific question
    /// (there can be only one answer per question)
    /// </summary>
    [Serializable]
    public class Answer
    {
        /// <summary>
        /// Identifies the question or category this answer belongs to. Only one answer is held per
        /// question.
        /// </summary>
        public string AnswerId { get; set; }

        /// <summary>
        /// The answer is always held as a string, even when the constraints ask for a number, so
        /// consumers parse it themselves.
        /// </summary>
        public string Value { get; set; }
    }
}
