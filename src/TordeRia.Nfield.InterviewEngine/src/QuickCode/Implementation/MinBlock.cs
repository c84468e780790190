/*
 * Identifies the Min block type and reports a Minimum input constraint; everything else comes from
 * RangeBlockBase.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	[BlockDefinition(BlockType.Min)]
	internal class MinBlock : RangeBlockBase
	{
		public override BlockType BlockType
		{
			get
			{
				return BlockType.Min;
			}
		}

		public override InputItemConstraintType ConstraintType
		{
			get
			{
				return InputItemConstraintType.Minimum;
			}
		}
	}
}
