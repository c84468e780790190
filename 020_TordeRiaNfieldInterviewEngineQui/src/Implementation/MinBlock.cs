/*
 * A range block for a lower limit. Reading is done by RangeBlockBase, and this class only sets the
 * block type and the Minimum constraint type.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Min)]
    internal class MinBlock : RangeBlockBase
    {
        public MinBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document, argumentFactory)
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.Min; }
        }

        /// <summary>
        /// The value GetConstraint compares against when this block is held in a container's
        /// constraint list.
        /// </summary>
        public override InputItemConstraintType ConstraintType
        {
            get { return InputItemConstraintType.Minimum; }
        }
    }
}
