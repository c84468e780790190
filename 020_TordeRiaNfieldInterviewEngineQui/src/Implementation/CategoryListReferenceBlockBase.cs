/*
 * Abstract compound block for category list references. It stores the single argument it reads
 * from the stream as ListReferenceArgument.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal abstract class CategoryListReferenceBlockBase : CompoundBlockBase, ICategoryListReferenceBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        protected CategoryListReferenceBlockBase(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public IArgument ListReferenceArgument { get; private set; }

        protected override void ReadBlockContents ( IStreamReader reader )
        {
            Ensure.ArgumentNotNull ( reader, "reader" );
            // The argument's kind is not checked; whatever type tag comes next in the stream is
            // accepted.
            ListReferenceArgument = _argumentFactory.CreateArgumentFromReader ( this, reader );
        }
    }
}
