/*
 * Block registered for BlockType.AddCategories, with its behaviour inherited from CopyBlockBase.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.AddCategories)]
    internal class AddCategoriesBlock : CopyBlockBase
    {
        public override BlockType BlockType => BlockType.AddCategories;
    }
}
