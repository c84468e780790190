/*
 * Concrete range constraint whose value reading comes entirely from RangeBlockBase.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Range)]
    internal class RangeBlock : RangeBlockBase
    {
        public override BlockType BlockType => BlockType.Range;

        public override InputItemConstraintType ConstraintType => InputItemConstraintType.Range;
    }
}
