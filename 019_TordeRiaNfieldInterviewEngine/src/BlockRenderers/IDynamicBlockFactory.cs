/*
 * Creates blocks at run time inside a document, either text blocks and style references, or
 * compound copies of blocks evaluated in a context.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IDynamicBlockFactory
    {
        ISimpleTextBlock CreateSimpleTextBlock(IDocument<IBlock> document, string text);
        IStyleReferenceBlock CreateStyleReferenceBlock(IDocument<IBlock> document, IArgument styleReference);
        /// <summary>
        /// Both copy methods return a compound block and take an evaluator context; the second
        /// copies a response block's category text.
        /// </summary>
        ICompoundBlock CreateCopy(IBlock firstBlock, IEvaluatorContext context);
        ICompoundBlock CreateCopyOfCategoryText(IResponseBlock responseBlock, IEvaluatorContext context);
    }
}
