/*
 * Declares registration of a rendering directive string for each QuickCode question type, with a
 * skipHistory flag, and lookup of the default directive for a type.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IRenderingDirectivesRegistry
    {
        void RegisterDirective(QuickCodeQuestionType questionType, string directive, bool skipHistory);
        string GetDefaultDirectiveForQuestionType(QuickCodeQuestionType questionType);
    }
}
