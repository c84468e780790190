/*
 * Drops category-list reference blocks during serialization: both converters return null. The
 * block is neither written nor restored, and the Block member is never set.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    [ProtoContract(AsReferenceDefault = true)]
    class NullCategoryListReferenceBlockSurrogate
    {
        [ProtoMember(1)]
        internal NullBlockSurrogate Block { get; set; }
        
        [ProtoConverter]
        public static NullCategoryListReferenceBlockSurrogate To(ICategoryListReferenceBlock value)
        {
            return null;
        }

        [ProtoConverter]
        public static ICategoryListReferenceBlock From(NullCategoryListReferenceBlockSurrogate value)
        {
            return null;
        }
    }
}
