/*
 * A compound block linking a question type to a default rendering directive text.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IDefaultRenderingDirectiveBlock : ICompoundBlock
    {

        QuickCodeQuestionType QuestionType { get; }

        ITextBlockArgument Directive { get; }
    }
}
