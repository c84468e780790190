/*
 * Sealed block marking End; it stores nothing and does not override how contents are read.
 */
#region

using TordeRia.Nfield.InterviewEngine.DependencyInjection;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.End)]
    internal sealed class EndBlock : BlockBase, IEndBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.End; }
        }
    }
}
