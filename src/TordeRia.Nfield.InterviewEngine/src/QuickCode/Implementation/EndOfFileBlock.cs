/*
 * Sealed block of type EndOfFile; it adds no data and relies on BlockBase to read its contents.
 */
#region

using TordeRia.Nfield.InterviewEngine.DependencyInjection;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.EndOfFile)]
    internal sealed class EndOfFileBlock : BlockBase, IEndOfFileBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.EndOfFile; }
        }
    }
}
