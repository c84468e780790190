/*
 * Block type for a return from a subroutine; it declares only its block type and does not override
 * content reading.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.ReturnFromSubroutine)]
    internal sealed class ReturnBlock : BlockBase, IReturnBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.ReturnFromSubroutine;
            }
        }
    }
}
