/*
 * Block of type CategoryListReference. All its loading comes from CategoryListReferenceBlockBase,
 * which reads one list reference argument; this class only reports its type.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.CategoryListReference)]
    internal sealed class CategoryListReferenceBlock : CategoryListReferenceBlockBase
    {
        public CategoryListReferenceBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base ( document, blockFactory, argumentFactory )
        {}

        public override BlockType BlockType
        {
            get { return BlockType.CategoryListReference; }
        }
    }
}
