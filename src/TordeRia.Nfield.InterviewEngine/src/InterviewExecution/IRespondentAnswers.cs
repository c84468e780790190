using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// Gives respondent answers and decides which segments, containers and answers are visible.
    /// </summary>
    internal interface IRespondentAnswers
    {
        IEnumerable<Answer> Answers { get; set; }

        bool IsSegmentVisible(string segmentId);

        /// <summary>
        /// when segment is linked to control block, its visibility is decided by evaluation of condition attached to control 
        /// </summary>
        bool IsContainerVisible(string containerId);

        IEnumerable<Answer> GetAnswersForSegment(string segmentId);

        bool IsVisible(Answer answer);

        /// <summary>
        /// Returns the answer to use in place of the one passed in.
        /// </summary>
        Answer TransformAnswer(Answer answer);

        /// <summary>
        /// The current repetition number while a matrix is being executed.
        /// </summary>
        int MatrixRepetitionNumber { get; }
    }
}
