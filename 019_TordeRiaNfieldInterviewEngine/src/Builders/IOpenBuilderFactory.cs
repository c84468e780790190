/*
 * Creates an open-answer builder for a screen from an id, the answer and the QuickCode question
 * type.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IOpenBuilderFactory
    {
        IOpenBuilder CreateOpenBuilder(IScreenBuilder screenBuilder, string id, string answer, QuickCodeQuestionType questionType);
    }
}
