/*
 * Maps a block type to its block renderer and a QuickCode question type to its input item
 * renderer.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IBlockRendererRegistry
    {
        IBlockRenderer GetRendererForBlockType(BlockType blockType);
        IQuestionTypeInputItemRenderer GetRendererForQuestionType(QuickCodeQuestionType questionType);
    }
}
