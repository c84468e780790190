/*
 * A compound block that reads its inner blocks from the stream. In Simulation or DataMap mode,
 * RearrangeBlocks flattens it. Its children are moved into its parent directly after it, keeping
 * their order, and the block itself is then removed, so the children take its place.
 */
using System.IO;

using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Block)]
    internal class BlockBlock : CompoundBlockBase, IBlockBlock
    {
        public override BlockType BlockType => BlockType.Block;

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            ReadInnerBlocks(reader, blockFactory, argumentFactory);
        }

        public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            var questionnaire = this.Document as Questionnaire;
            if (questionnaire != null && 
                (questionnaire.Mode == QuestionnaireMode.Simulation || questionnaire.Mode == QuestionnaireMode.DataMap))
            {
                var parentElement = Parent;

                var allChildren = this.AllChildren();

                // Each child goes in after the one before it, starting after this block, so the
                // children take this block's place among its siblings.
                StructuredDocuments.IDocumentElement<IBlock> insertAfter = this;
                foreach (var child in allChildren)
                {
                    parentElement.InsertChildAfter(child, insertAfter);
                    insertAfter = child;
                }

                // The block is removed only after the loop because it is the anchor for the first
                // insertion; removing it earlier would leave nothing to insert after.
                parentElement.RemoveChild(this);
            }
        }
    }
}
