/*
 * Block registered for BlockType.CategoryListReference; the base class reads its list reference
 * and optional filter.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.CategoryListReference)]
    internal sealed class CategoryListReferenceBlock : CategoryListReferenceBlockBase, ICategoryListReferenceBlock
    {
        public override BlockType BlockType => BlockType.CategoryListReference;
    }
}
