/*
 * Serializes a category-list reference block by wrapping a BlockSurrogate. The block is therefore
 * stored as a tree path and restored by looking it up in the questionnaire.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    [ProtoContract(AsReferenceDefault = true)]
    class CategoryListReferenceBlockSurrogate
    {
        [ProtoMember(1)]
        internal BlockSurrogate Block { get; set; }
        
        [ProtoConverter]
        public static CategoryListReferenceBlockSurrogate To(ICategoryListReferenceBlock value)
        {
            if (value == null)
            {
                return null;
            }

            return new CategoryListReferenceBlockSurrogate
            {
                Block = BlockSurrogate.To(value)
            };
        }

        [ProtoConverter]
        public static ICategoryListReferenceBlock From(CategoryListReferenceBlockSurrogate value)
        {
            // If the looked-up block is not an ICategoryListReferenceBlock, the as-cast gives null
            // rather than throwing.
            return BlockSurrogate.From(value.Block) as ICategoryListReferenceBlock;
        }
    }
}
