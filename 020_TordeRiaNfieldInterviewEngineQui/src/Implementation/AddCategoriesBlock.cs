/*
 * Block of type AddCategories. It reads a target argument and then a source argument, exactly as
 * CopyBlockBase does, and adds no members of its own.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.AddCategories)]
    internal class AddCategoriesBlock : CopyBlockBase
    {
        public AddCategoriesBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory )
            : base(document,argumentFactory)
        {}

        public override BlockType BlockType
        {
            get { return BlockType.AddCategories; }
        }
    }
}
