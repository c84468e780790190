/*
 * Sealed block of type EndUsable; like the other end markers it carries no fields and no content
 * reader.
 */
#region

using TordeRia.Nfield.InterviewEngine.DependencyInjection;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.EndUsable)]
    internal sealed class EndUsableBlock : BlockBase, IEndUsableBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.EndUsable; }
        }
    }
}
