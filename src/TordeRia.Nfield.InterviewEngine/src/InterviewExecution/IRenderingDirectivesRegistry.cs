using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// An internal interface for registering and providing data for rendering directives.
    /// </summary>
    internal interface IRenderingDirectivesRegistry
    {
        /// <summary>
        /// Registers a rendering directive for a question type.
        /// </summary>
        /// <param name="questionType">Question type.</param>
        /// <param name="directive">Rendering directive.</param> 
        /// <param name="skipHistory">Whether this should be stored in history.</param> 
        void RegisterDirective (QuickCodeQuestionType questionType, string directive, bool skipHistory = false);

        /// <summary>
        /// Gets a rendering directive for a question type.
        /// </summary>
        /// <param name="questionType">Question type.</param>
        /// <returns>Rendering directive for the question type.</returns>
        string GetDirectiveForQuestionType (QuickCodeQuestionType questionType);

        /// <summary>
        /// Sets the local rendering directive. This directive overrides the rendering directive for every question type.
        /// </summary>
        /// <param name="directive">Rendering directive.</param>
        void SetLocalDirective (string directive);

        /// <summary>
        /// Adds the UI options defined for this question to all UI options set globally.
        /// </summary>
        /// <param name="options">UI options for this question.</param>
        /// <returns>Options joined with any defined global options.</returns>
        IEnumerable<UIOption> CombineWithGlobalOptions(IEnumerable<UIOption> options);

        /// <summary>
        /// Sets UI options for all questions unless overriden.
        /// </summary>
        /// <param name="options">UI options for this question.</param>
        /// <param name="skipHistory">should this be persisted in history.</param>
        /// <returns>Options joined with the previously defined global options.</returns>
        IEnumerable<UIOption> SetGlobalOptions(IEnumerable<UIOption> options, bool skipHistory);
    }
}
