using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Answers stored by the interview, encoded as data bytes. Contains closed ended answers and open ended answers
    /// in separate list. It also contains some data used for resuming interview no matter on which machine or which
    /// browser at a later point in time it is resumed.
    /// The advantage of storing data in this way is that when re-instantiating the interview after the user resumes
    /// the interview, we need fewer interactions with the database to prepopulate the interview.
    /// </summary>
    public interface IInterviewAnswerData
    {
        /// <summary>
        /// Answers to closed ended questions, encoded as data bytes.
        /// </summary>
        IEnumerable<byte[]> ClosedAnswerData { get; }

        /// <summary>
        /// Answers to open ended questions, encoded as data bytes.
        /// </summary>
        IEnumerable<byte[]> OpenEndedAnswerData { get; }

        /// <summary>
        /// Data used in the process of resuming interview, regardless of the machine/browser where its resumed
        /// at a later point in time.
        /// </summary>
        IEnumerable<byte> ResumeData { get; }
    }
}
