/*
 * Maps a block type to the renderer registered for it.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IBlockRendererRegistry
    {
        IBlockRenderer GetRendererForBlockType(BlockType blockType);
    }
}
