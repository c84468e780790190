/*
 * Jump block for stratification; its only change to JumpBlockBase is reporting itself as
 * expensive.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Stratification)]
    internal class StratificationBlock : JumpBlockBase
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Stratification;
            }
        }

        public override bool IsExpensive
        {
            get
            {
                return true;
            }
        }
    }
}
