/*
 * Builds runtime text blocks and assembles flattened copies of questionnaire text, for example
 * category text. It is registered as a singleton and holds no per-call state, so one instance
 * serves every caller. Each new block is resolved from the dependency resolver with the target
 * document injected. CreateCopy collects the children of text-parent blocks into one new compound
 * block. Simple text and style references are copied, buffer text is replaced by its finalized
 * value, and every other child type is dropped.
 */
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [Binding(typeof(IDynamicBlockFactory), Behavior = BindingBehavior.Singleton)]
    internal class DynamicBlockFactory : IDynamicBlockFactory
    {
        private readonly IDependencyResolver _dependencyResolver;
        private readonly IFinalizeBufferBlock _finalizeBufferBlock;

        public DynamicBlockFactory(IDependencyResolver dependencyResolver, IFinalizeBufferBlock finalizeBufferBlock)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(finalizeBufferBlock, "finalizeBufferBlock");

            _dependencyResolver = dependencyResolver;
            _finalizeBufferBlock = finalizeBufferBlock;
        }

        #region IDynamicBlockFactory Members

        public ISimpleTextBlock CreateSimpleTextBlock(IDocument<IBlock> document, string text)
        {
            var block = _dependencyResolver.ResolveWithInjectedArgument<DynamicSimpleTextBlock>("document", document);
            block.Text = text;
            return block;
        }

        public IStyleReferenceBlock CreateStyleReferenceBlock(IDocument<IBlock> document, IArgument styleReference)
        {
            var block = _dependencyResolver.ResolveWithInjectedArgument<DynamicStyleReferenceBlock>("document", document);
            block.StyleReference = styleReference;
            return block;
        }

        private ICompoundBlock CreateTextBlock(IDocument<IBlock> document)
        {
            var result = _dependencyResolver.ResolveWithInjectedArgument<DynamicTextBlock>("document", document);
            return result; 
        }

        /// <summary>
        /// Walks firstBlock and each of its following siblings. Only GenericTextParent blocks
        /// contribute; their children are copied into a single new block in the first block's
        /// document. Other sibling types are skipped, not copied.
        /// </summary>
        public ICompoundBlock CreateCopy(IBlock firstBlock, IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(firstBlock, "firstBlock");

            ICompoundBlock result = CreateTextBlock(firstBlock.Document);
            IBlock block = firstBlock;
            do
            {
                switch (block.BlockType)
                {
                    case BlockType.GenericTextParent:
                        AddChildBlocksToTextBlock(block, result, context);
                        break;
                }

                // The loop ends at the last sibling, or at any sibling that is not an IBlock.
                block = block.NextSibling as IBlock;
            }
            while (block != null);

            return result;
        }

        public ICompoundBlock CreateCopyOfCategoryText(IResponseBlock responseBlock, IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(responseBlock, "responseBlock");
            // The response block must have a first child; copying starts there and runs through
            // that child's siblings.
            return CreateCopy(responseBlock.FirstChild.Element, context);
        }

        #endregion

        /// <summary>
        /// Copies every direct child of blockWithChildren, in order, onto the end of textBlock.
        /// </summary>
        private void AddChildBlocksToTextBlock(IDocumentElement<IBlock> blockWithChildren,
            IDocumentElement<IBlock> textBlock, IEvaluatorContext context)
        {
            for (IDocumentElement<IBlock> childBlockElement = blockWithChildren.FirstChild;
                 childBlockElement != null;
                 childBlockElement = childBlockElement.NextSibling)
            {
                IBlock childBlock = childBlockElement.Element;
                AppendCopyToTextBlock(childBlock, textBlock,context);
            }
        }

        private void AppendCopyToTextBlock(IBlock childBlock, IDocumentElement<IBlock> textBlock,
                                           IEvaluatorContext context)
        {
            IBlock copy;
            switch (childBlock.BlockType)
            {
                case BlockType.SimpleText:
                    copy = CreateSimpleTextBlock(textBlock.Document, ((ISimpleTextBlock) childBlock).Text);
                    break;

                case BlockType.StyleReference:
                    // The copy is assigned the same IArgument object, not a duplicate of it.
                    copy = CreateStyleReferenceBlock(textBlock.Document, ((IStyleReferenceBlock) childBlock).StyleReference);
                    break;

                case BlockType.BufferText:
                    // Passes this factory to the finalizer. If the result is itself a text parent,
                    // its children are spliced into textBlock instead of nesting the parent, so
                    // the copy stays one level deep.
                    copy = _finalizeBufferBlock.GetFinalizedBufferValue((IBufferBlock) childBlock, context, this);
                    if (copy.BlockType == BlockType.GenericTextParent)
                    {
                        AddChildBlocksToTextBlock(copy, textBlock,context);
                        return;
                    }

                    break;

                default:
                    // We ignore all other types of blocks
                    return;
            }

            textBlock.AppendChild(copy);
        }
    }
}
