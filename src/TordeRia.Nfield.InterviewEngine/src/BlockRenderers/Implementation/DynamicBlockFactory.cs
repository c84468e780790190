/*
 * Builds in-memory blocks tied to a given document and copies the displayed text of a block chain
 * into a fresh dynamic text block. CreateCopy walks a block and its later siblings and keeps only
 * blocks of type Text, copying each of their children. Style references and simple texts become
 * new dynamic blocks. Buffers are first resolved through the finalize-buffer service, which is
 * handed this factory. Any other child type is dropped. A resolved buffer that is itself a Text
 * block is flattened into its children rather than nested.
 */
using System;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [Binding(typeof(IDynamicBlockFactory), Behavior = BindingBehavior.Singleton)]
    internal class DynamicBlockFactory : IDynamicBlockFactory
    {
        private readonly IFinalizeBufferBlock _finalizeBufferBlock;

        public DynamicBlockFactory(IFinalizeBufferBlock finalizeBufferBlock)
        {
            Ensure.ArgumentNotNull(finalizeBufferBlock, nameof(finalizeBufferBlock));
            _finalizeBufferBlock = finalizeBufferBlock;
        }

        public ISimpleTextBlock CreateSimpleTextBlock(IDocument<IBlock> document, string text, bool isInterviewDependent)
        {

            // The block only records its document; it is not appended to any parent here.
            var block = new DynamicSimpleTextBlock()
            {
                Document = document,
                Text = text,
                IsInterviewDependent = isInterviewDependent
            };
            return block;
        }

        public IStyleReferenceBlock CreateStyleReferenceBlock(IDocument<IBlock> document, IArgument styleReference)
        {
            var block = new DynamicStyleReferenceBlock()
            {
                Document = document,
                StyleReference = styleReference
            };
            return block;
        }

        private static ICompoundBlock CreateTextBlock(IDocument<IBlock> document)
        {
            var block = new DynamicTextBlock()
            {
                Document = document
            };
            return block;
        }

        public ICompoundBlock CreateCopy(IBlock firstBlock, IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(firstBlock, nameof(firstBlock));

            // The copy belongs to the same document as the first block of the chain.
            ICompoundBlock textBlock = CreateTextBlock(firstBlock.Document);

            IBlock childBlock = firstBlock;
            // The do-while examines firstBlock even when it has no siblings; a non-Text block adds
            // nothing, but the walk continues past it.
            do
            {
                if (childBlock.BlockType == BlockType.Text)
                {
                    AddChildBlocksToTextBlock(childBlock, textBlock, context);
                }

                // A sibling that is not an IBlock makes the cast yield null and ends the walk.
                childBlock = childBlock.NextSibling as IBlock;
            }
            while (childBlock != null);

            return textBlock;
        }

        public ICompoundBlock CreateCopyOfCategoryText(IResponseBlock responseBlock, IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(responseBlock, nameof(responseBlock));

            // Copying starts at the response block's first child, so the response block itself is
            // not part of the copy.
            return CreateCopy(responseBlock.FirstChild.Element, context);
        }

        private void AddChildBlocksToTextBlock(IDocumentElement<IBlock> blockWithChildren, IDocumentElement<IBlock> textBlock, IEvaluatorContext context)
        {
            // Loop through the children of the buffer
            for (IDocumentElement<IBlock> child = blockWithChildren.FirstChild; child != null; child = child.NextSibling)
            {
                AppendCopyToTextBlock(child.Element, textBlock, context);
            }
        }

        private void AppendCopyToTextBlock(IBlock childBlock, IDocumentElement<IBlock> textBlock, IEvaluatorContext context)
        {
            IBlock newChildBlock;
            switch (childBlock.BlockType)
            {
                case BlockType.TextStyleReference:
                    newChildBlock = CreateStyleReferenceBlock(textBlock.Document, ((IStyleReferenceBlock)childBlock).StyleReference);
                    break;

                case BlockType.Buffer:
                    // The finalized value can be any block type; only a Text result is flattened,
                    // and any other is appended unchanged.
                    newChildBlock = _finalizeBufferBlock.GetFinalizedBufferValue((IBufferBlock)childBlock, context, this);
                    if (newChildBlock.BlockType != BlockType.Text)
                    {
                        break;
                    }

                    // Buffers shouldn't have dynamic text blocks as children.
                    // Move the block's children into the destination
                    AddChildBlocksToTextBlock(newChildBlock, textBlock, context);
                    // Returning here means the resolved Text block itself is never appended, only
                    // copies of its children.
                    return;

                case BlockType.SimpleText:
                    // Copied simple text is marked as not interview dependent, whatever the source
                    // block was.
                    newChildBlock = CreateSimpleTextBlock(textBlock.Document, ((ISimpleTextBlock)childBlock).Text, false);
                    break;

                default:
                    // Do nothing
                    return;
            }
            // Children are appended in source order, so the copy keeps the original text sequence.
            textBlock.AppendChild(newChildBlock);
        }

    }
}
