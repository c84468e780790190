/*
 * Style-reference block created at interview run time, serialized with protobuf by reference,
 * whose StyleReference argument is the one serialized member; it reports itself as a reference
 * rather than a definition.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class DynamicStyleReferenceBlock : DynamicBlockBase, IStyleReferenceBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.TextStyleReference; }
        }

        public bool IsDefinition
        {
            get { return false; }
        }

        [ProtoMember(1)]
        public IArgument StyleReference { get; set; }

        /// <summary>
        /// Hard-coded to true, so the base class treats this block as whitespace-only.
        /// </summary>
        protected override bool IsWhitespaceOnly
        {
            get { return true; }
        }
    }
}
