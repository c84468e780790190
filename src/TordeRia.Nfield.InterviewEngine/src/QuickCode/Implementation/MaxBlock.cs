/*
 * Identifies the Max block type and reports a Maximum input constraint; everything else comes from
 * RangeBlockBase.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	[BlockDefinition(BlockType.Max)]
	internal class MaxBlock : RangeBlockBase
	{
		public override BlockType BlockType
		{
			get
			{
				return BlockType.Max;
			}
		}

		public override InputItemConstraintType ConstraintType
		{
			get
			{
				return InputItemConstraintType.Maximum;
			}
		}
	}
}
