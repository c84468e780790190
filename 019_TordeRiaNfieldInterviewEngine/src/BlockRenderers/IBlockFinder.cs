/*
 * Declares lookups that start from a given block and find a question, subroutine, category list,
 * form item or response block, or a block at the base level for a block type.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IBlockFinder
    {
        /// <summary>
        /// Takes the question number as a double, while FindQuestionFormItem takes an int; it also
        /// takes a language and the inCurrentContext flag.
        /// </summary>
        IQuestionBlock FindQuestion(IBlock current, double questionNumber, string language, bool inCurrentContext);

        IBlock GetBaseLevel(IBlock current, BlockType blockType);

        ISubroutineBlock FindSubroutine(IBlock current, string name);
        IListBlock FindCategoryList(IBlock current, string listReference, string language);
        IInputItem FindQuestionFormItem(IBlock current, int questionNumber, int formItemIndex);

        IResponseBlock FindResponseBlock(IBlock parent, string code);
    }
}
