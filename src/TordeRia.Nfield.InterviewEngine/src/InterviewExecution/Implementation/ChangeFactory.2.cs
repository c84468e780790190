/*
 * Builds the undo records that question data objects add to a change history. Each method only
 * passes its arguments to the matching change constructor.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// Registered as a singleton. The class holds no fields, so all callers can share the one
    /// instance.
    /// </summary>
    [DependencyInjection.Binding(typeof(IChangeFactory), Behavior = DependencyInjection.BindingBehavior.Singleton)]
    internal class ChangeFactory : IChangeFactory
    {
        /// <summary>
        /// removeCode true means undoing removes the code. For example,
        /// QuestionDataCodes.AddCode(4) passes true, so an undo drops code 4 again.
        /// </summary>
        public QuestionDataCodeChange CreateQuestionDataCodeChange(IQuestionData questionData, int code, bool removeCode)
        {
            return new QuestionDataCodeChange(questionData, code, removeCode);
        }
        
        public QuestionDataChange CreateQuestionDataChange(IQuestionData questionData, bool removeData)
        {
            return new QuestionDataChange(questionData, removeData);
        }
        
        public QuestionDataOpenAnswerChange CreateQuestionDataOpenAnswerChange(IQuestionData questionData, String id, String answer)
        {
            return new QuestionDataOpenAnswerChange(questionData, id, answer);
        }
        
        public QuestionDataAnswerOrderChange CreateQuestionDataAnswerOrderChange(IQuestionData questionData, String answerOrder)
        {
            return new QuestionDataAnswerOrderChange(questionData, answerOrder);
        }
    }
}
