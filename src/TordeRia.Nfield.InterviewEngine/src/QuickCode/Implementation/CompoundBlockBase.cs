/*
 * Base for blocks that hold child blocks. ReadInnerBlocks is meant to be the final step of a
 * subclass's ReadBlockContents. It keeps asking the block factory for child blocks, passing this
 * block as their parent, until the stream is exhausted, and then calls RearrangeBlocks to prune
 * children. Both the whitespace check and the pruning walk the children through FirstChild and
 * NextSibling.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal abstract class CompoundBlockBase : BlockBase, ICompoundBlock
    {
        public override sealed bool IsContainer
        {
            get { return true; }
        }

        protected internal void ReadInnerBlocks(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNull(blockFactory, "blockFactory");

            // This loop uses up everything left in the stream, so any field a subclass reads after
            // this call would find no data.
            while (!reader.IsAtEndOfStream())
            {
                blockFactory.CreateBlockFromReader(Document, this, reader);
            }
            RearrangeBlocks(blockFactory, argumentFactory);
        }

        protected override bool AllChildrenAreWhitespaceOnly
        {
            get
            {
                // The walk stops at a missing sibling or at a sibling without an element. With no
                // children the loop never runs and the result is true.
                for (IDocumentElement<IBlock> currentChild = FirstChild;
                    currentChild != null && currentChild.Element != null;
                    currentChild = currentChild.NextSibling)
                {
                    if (!currentChild.Element.IsWhiteSpace)
                        return false;
                }

                return true;
            }
        }

        public virtual void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            // Plain text children are dropped only while a data map is being generated, and only
            // for these four block types.
            if (this.IsGeneratingDataMap
                && this.BlockType.IsOneOf(BlockType.Repeat,
                    BlockType.New, BlockType.Subroutine,
                    BlockType.If))
            {
                for (IDocumentElement<IBlock> currentChild = this.FirstChild;
                    currentChild != null;
                    currentChild = currentChild.NextSibling)
                {
                    if (currentChild.Element.BlockType == BlockType.SimpleText)
                    {
                        this.RemoveChild(currentChild);
                    }
                }
            }
        }
    }
}
