/*
 * Takes all of its reading from CopyBlockBase and differs only in block type.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.RemoveCategories)]
    internal class RemoveCategoriesBlock : CopyBlockBase
    {
        public override BlockType BlockType => BlockType.RemoveCategories;
    }
}
