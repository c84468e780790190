using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Base class for blocks showing pictures
    /// </summary>
    internal abstract class PictureBlockBase : CompoundBlockBase, IPictureBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="blockFactory"></param>
        /// <param name="argumentFactory"></param>
        protected PictureBlockBase(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            // Subclasses read their file name through this factory, so it is required up front.
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        /// <summary>
        /// Argument factory
        /// </summary>
        protected IArgumentFactory ArgumentFactory
        {
            get { return _argumentFactory; }
        }

        /// <summary> The name of the file to display. relative to the Questionnaires folder </summary>
        public IArgument RelativeFileNameArgument { get; protected set; }

        /// <summary>
        /// Gets all the contents of the block
        /// </summary>
        /// <param name="reader"></param>
        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // Reads only the file name argument; inner blocks are not read here.
            RelativeFileNameArgument = ReadFileNameArgument(reader);
        }

        /// <summary>
        /// Each picture kind lays out its arguments differently, so the subclass decides what to
        /// read.
        /// </summary>
        protected abstract IArgument ReadFileNameArgument(IStreamReader reader);
    }
}
