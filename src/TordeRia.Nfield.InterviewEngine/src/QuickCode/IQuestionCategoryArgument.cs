/*
 * Question number argument extended with an integer category reference and id.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IQuestionCategoryArgument : IQuestionNumberArgument
    {
        int CategoryReference { get; }

        IIdArgument CategoryReferenceId { get; }
    }
}
