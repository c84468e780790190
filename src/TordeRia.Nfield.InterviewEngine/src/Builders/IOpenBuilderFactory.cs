/*
 * Declares creation of an open builder from a segment builder, an id, an answer and a question
 * type.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IOpenBuilderFactory
    {
        IOpenBuilder CreateOpenBuilder(ISegmentBuilder segmentBuilder, string id, string answer, QuickCodeQuestionType questionType);
    }
}
