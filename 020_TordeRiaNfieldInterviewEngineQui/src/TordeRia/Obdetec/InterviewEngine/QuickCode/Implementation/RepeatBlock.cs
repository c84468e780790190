using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Block for adding multiple, identical fields
    /// </summary>
    [BlockDefinition(BlockType.Repeat)]
    internal class RepeatBlock : CompoundBlockBase, IRepeatBlock
    {   
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="blockFactory"></param>
        public RepeatBlock(IDocument<IBlock> document, IBlockFactory blockFactory)
            : base(document, blockFactory)
        {
        }

        /// <summary>
        /// Returns the BlockType for this block
        /// </summary>
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Repeat;
            }
        }

        /// <summary>
        /// The number of cases to be repearted
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Gets or sets the ControlBlock property value
        /// </summary>
        public virtual IControlBlock Control { get; set; }

        public QuestionnaireItemOptions Options
        {
            get;
            private set;
        }

        public IField Field
        {
            get;
            private set;
        }

        public Order RepeatOrder
        {
            get
            {
                // Randomize wins when both randomize and rotate flags are set.
                if ((Options & QuestionnaireItemOptions.RandomizeOrder) == QuestionnaireItemOptions.RandomizeOrder)
                {
                    return Order.Randomized;
                }
                if ((Options & QuestionnaireItemOptions.RotateOrder) == QuestionnaireItemOptions.RotateOrder)
                {
                    return Order.Rotated;
                }
                return Order.None;
            }
        }

        /// <summary>
        /// Gets the bock contents from a IStreamReader
        /// </summary>
        /// <param name="reader"></param>
        protected override void ReadBlockContents(IStreamReader reader )
        {
            Ensure.ArgumentNotNull(reader,"reader");
            // Each field is preceded by one byte that is read and dropped to keep the stream
            // aligned.
            reader.ReadByte();
            Count = reader.ReadInt32();
            reader.ReadByte();
            Options = (QuestionnaireItemOptions)reader.ReadInt64();
            reader.ReadByte();
            // Field values are read in the same order as in a question: position, length,
            // fraction, options.
            Field = new Field
            {
                Position = reader.ReadInt32(),
                Length = reader.ReadInt32(),
                Fraction = reader.ReadInt32(),
                Options = (FieldOptions)reader.ReadInt32()
            };
            ReadInnerBlocks(reader);
        }
    }
}
