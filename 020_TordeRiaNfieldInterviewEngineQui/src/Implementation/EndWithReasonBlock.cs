/*
 * Block of type EndWithReason. Its only content is a reason argument, of any kind, read through
 * the argument factory after the line number.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.EndWithReason)]
    internal sealed class EndWithReasonBlock : BlockBase, IEndWithReasonBlock
    {
        public EndWithReasonBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document)
        {
            Ensure.ArgumentNotNull ( argumentFactory, "argumentFactory" );
            _argumentFactory = argumentFactory;
        }

        public override BlockType BlockType
        {
            get { return BlockType.EndWithReason; }
        }

        public IArgument Reason { get; private set; }

        private readonly IArgumentFactory _argumentFactory;

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // The argument's kind is not checked, so whatever argument type the stream holds next
            // becomes the Reason.
            Reason = _argumentFactory.CreateArgumentFromReader ( this,  reader);
        }
    }
}
