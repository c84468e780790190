using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// An instruction to render this questionnaire item in specified way
    /// </summary>
    [BlockDefinition(BlockType.RenderingDirective)]
    internal class RenderingDirectiveBlock : CompoundBlockBase, IRenderingDirectiveBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="blockFactory"></param>
        /// <param name="argumentFactory"></param>
        public RenderingDirectiveBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        /// <summary>
        /// Returns the Block type
        /// </summary>
        public override BlockType BlockType
        {
            get { return BlockType.RenderingDirective; }
        }

        /// <summary>
        /// Read the block contents
        /// </summary>
        /// <param name="reader">A IStreamReader</param>
        protected override void ReadBlockContents(IStreamReader reader)
        {
            // The directive must be a text block argument or the cast throws; no inner blocks are
            // read.
            Directive = (ITextBlockArgument)_argumentFactory.CreateArgumentFromReader(this, reader);
        }

        /// <summary>
        /// Gets the rendering directive name
        /// </summary>
        public ITextBlockArgument Directive { get; private set; }

        public InputItemConstraintType ConstraintType
        {
            // Lets the directive be handled like an input item constraint.
            get { return InputItemConstraintType.RenderingDirective; }
        }
    }
}
