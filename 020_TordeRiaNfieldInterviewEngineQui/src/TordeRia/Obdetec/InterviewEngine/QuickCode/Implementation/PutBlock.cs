using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// A block enclosing text that will be duplicated several places in a question
    /// </summary>
    [BlockDefinition(BlockType.Put)]
    internal class PutBlock : CompoundBlockBase, IPutBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="blockFactory"></param>
        /// <param name="argumentFactory"></param>
        public PutBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory) : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        /// <summary>
        /// Returns the Block type
        /// </summary>
        public override BlockType BlockType
        {
            get { return BlockType.Put; }
        }

        /// <summary>
        /// The destination of the value, for example NUM2[QUESTION.COLUMN]
        /// </summary>
        public IVariableReferenceArgument VariableReference { get; private set; }

        /// <summary>
        /// Get the value to be placed, for example "Old work"
        /// </summary>
        public IArgument ValueExpression { get; private set; }

        /// <summary>
        /// Gets the block contents from a IStreamReader
        /// </summary>
        /// <param name="reader">A IStremReader</param>
        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader,"reader");
            // The cast requires the first argument to be a variable reference; a null result skips
            // the array index read.
            VariableReference = (IVariableReferenceArgument) _argumentFactory.CreateArgumentFromReader(this, reader);
            if (VariableReference != null)
            {
                // The array index follows the reference in the stream and must be read before the
                // value expression.
                VariableReference.LoadArrayIndex(this, reader);
            }
            // The value expression is read last, after any array index.
            ValueExpression = _argumentFactory.CreateArgumentFromReader(this, reader);
        }
    }
}
