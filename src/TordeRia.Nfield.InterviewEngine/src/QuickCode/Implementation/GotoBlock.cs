/*
 * Jump block of type Goto; it adds only its BlockType to what JumpBlockBase provides.
 */
#region

using TordeRia.Nfield.InterviewEngine.DependencyInjection;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Goto)]
    internal class GotoBlock : JumpBlockBase
    {
        public override BlockType BlockType
        {
            get { return BlockType.Goto; }
        }
    }
}
