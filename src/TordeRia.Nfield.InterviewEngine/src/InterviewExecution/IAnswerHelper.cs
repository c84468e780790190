using TordeRia.Nfield.InterviewEngine.QuickCode;

using System;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// Helper methods for handling q-file constructs involving answered questions
    /// </summary>
    internal interface IAnswerHelper
    {
        /// <summary>
        /// Returns an object, not a string; isArrayReference marks an answer that refers to an
        /// array.
        /// </summary>
        Object GetValueForAnswerAsText(IQuestionBlock block, IExecutionContext context, string answer, bool isArrayReference);
    }
}
