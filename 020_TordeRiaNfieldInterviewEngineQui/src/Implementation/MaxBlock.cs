/*
 * A range block for an upper limit. Reading is done by RangeBlockBase, and this class only sets
 * the block type and the Maximum constraint type.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Max)]
    internal class MaxBlock : RangeBlockBase
    {
        public MaxBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document, argumentFactory)
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.Max; }
        }

        /// <summary>
        /// The value GetConstraint compares against when this block is held in a container's
        /// constraint list.
        /// </summary>
        public override InputItemConstraintType ConstraintType
        {
            get { return InputItemConstraintType.Maximum; }
        }
    }
}
