/*
 * Block of type Dummy with no payload of its own; reading is left entirely to BlockBase.
 */
#region

using TordeRia.Nfield.InterviewEngine.DependencyInjection;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Dummy)]
    internal class DummyBlock : BlockBase, IDummyBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.Dummy; }
        }
    }
}
