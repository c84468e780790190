using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Removes categories from the question category input item collection
    /// </summary>
    [BlockDefinition(BlockType.RemoveCategories)]
    internal class RemoveCategoriesBlock : CopyBlockBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="argumentFactory"></param>
        public RemoveCategoriesBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document, argumentFactory)
        {   
        }

        /// <summary> Returns the BlockType for this block </summary>
        public override BlockType BlockType
        {
            // Reading is shared with the copy blocks; only the type differs.
            get { return BlockType.RemoveCategories; }
        }
    }
}
