/*
 * Compound block binding a question type to a rendering directive held as a text block argument.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IDefaultRenderingDirectiveBlock : ICompoundBlock
    {
        QuickCodeQuestionType QuestionType { get; }
        ITextBlockArgument Directive { get; }
    }
}
