/*
 * Declares the lookups that renderers use to find related blocks from a starting block. It finds
 * questions by number, subroutines by name and category lists by reference, as well as parent,
 * base, child, init, end page and template blocks.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IBlockFinder
    {
        /// <summary>
        /// Question numbers are doubles here but ints in FindQuestionFormItem. When omitted,
        /// language defaults to null and inCurrentContext to false.
        /// </summary>
        IQuestionBlock FindQuestion(IBlock current, double questionNumber, string language = null, bool inCurrentContext = false);
        IQuestionBlock FindQuestionOrBaseQuestion(IBlock current, double questionNumber, string language = null, bool inCurrentContext = false);
        IBlock GetBaseLevel(IBlock current, BlockType blockType);
        ISubroutineBlock FindSubroutine(IBlock current, string name);
        IListBlock FindCategoryList(IBlock current, string listReference, string language = null);
        IInputItem FindQuestionFormItem(IBlock current, int questionNumber, int formItemIndex);
        IFormItemBlock FindBaseFormItemBlock(IFormItemBlock formItemBlock);
        IQuestionBlock FindParentQuestionBlock(IBlock block, IExecutionContext context);
        IInitBlock FindInitBlock(IBlock block);
        IEndpageBlock FindEndpageBlock(IBlock block, int endReason, string language);
        ITemplateBlock FindDefaultTemplateBlock(IBlock block);
        T FindTypedChildBlock<T>(IBlock current) where T : IBlock;
    }
}
