/*
 * Declares a factory for blocks made at run time. It makes text blocks and style-reference blocks
 * for a given document, and compound copies of a block or of a response block's category text
 * within an evaluator context.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IDynamicBlockFactory
    {
        ISimpleTextBlock CreateSimpleTextBlock(IDocument<IBlock> document, string text, bool isInterviewDependent);
        IStyleReferenceBlock CreateStyleReferenceBlock(IDocument<IBlock> document, IArgument styleReference);
        ICompoundBlock CreateCopy(IBlock firstBlock, IEvaluatorContext context);
        ICompoundBlock CreateCopyOfCategoryText(IResponseBlock responseBlock, IEvaluatorContext context);
    }
}
