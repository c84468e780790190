/*
 * Block registered for BlockType.Back, with its jump behaviour inherited from JumpBlockBase.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Back)]
    internal class BackBlock : JumpBlockBase
    {
        public override BlockType BlockType => BlockType.Back;
    }
}
