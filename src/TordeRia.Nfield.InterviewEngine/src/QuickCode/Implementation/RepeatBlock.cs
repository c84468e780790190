/*
 * Describes a repeated group of input items, either read from the stream or built directly through
 * its constructors, carrying a count, item options, a field layout and a control block.
 * DisplayOrder maps the option flags to an order with its own precedence and reports None whenever
 * a DataMap is being generated.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.Collections.Generic;
    using System.IO;
    using TordeRia.Nfield.InterviewEngine.Extensions;
    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Repeat)]
    internal class RepeatBlock : InputItemConstraintContainerBase, IRepeatBlock, IControlBlockHolder
    {
        public RepeatBlock()
        {
        }

        /// <summary>
        /// Builds a repeat in code instead of from the stream; SkipMissingCategories stays false
        /// here.
        /// </summary>
        public RepeatBlock(int count, QuestionnaireItemOptions options, IField field, IControlBlock control, IEnumerable<IInputItemConstraint> constraints)
           : base(constraints)
        {
            Count = count;
            Options = options;
            Field = field;
            Control = control;
        }

        /// <summary>
        /// The only path that turns SkipMissingCategories on; repeats read from the stream keep it
        /// false.
        /// </summary>
        public RepeatBlock(int count, QuestionnaireItemOptions options, IField field, IControlBlock control, IEnumerable<IInputItemConstraint> constraints, int lineNumber, long executionId)
            : this(count, options, field, control, constraints)
        {
            LineNumber = lineNumber;
            this.SkipMissingCategories = true;
            ExecutionId = executionId;
        }

        public override BlockType BlockType => BlockType.Repeat;

        public int Count { get; protected set; }

        public QuestionnaireItemOptions Options { get; protected set; }

        public IField Field { get; protected set; }

        /// <summary>
        /// False when Document is null or is not a Questionnaire.
        /// </summary>
        public bool IsRunningSimulation => Document is Questionnaire doc && doc.Mode == QuestionnaireMode.Simulation;

        public bool SkipMissingCategories { get; private set; }

        public Order DisplayOrder
        {
            get
            {
                // When generating Datamap, we want original sequence of repeat in order to render from Datamap in the same way
                if (IsGeneratingDataMap)
                {
                    return Order.None;
                }

                // The precedence differs from QuestionBlock's: Randomized, Rotated, Ordered, then
                // Sorted, so options holding both RandomizeOrder and SortOrder give Randomized
                // here.
                if (Options.HasFlag(QuestionnaireItemOptions.RandomizeOrder))
                {
                    return Order.Randomized;
                }

                if (Options.HasFlag(QuestionnaireItemOptions.RotateOrder))
                {
                    return Order.Rotated;
                }

                if (Options.HasFlag(QuestionnaireItemOptions.DisplayInOrder))
                {
                    return Order.Ordered;
                }

                if (Options.HasFlag(QuestionnaireItemOptions.SortOrder))
                {
                    return Order.Sorted;
                }

                return Order.None;
            }
        }

        /// <summary>
        /// Layout after the header: a byte, a 32-bit count, a byte, a 64-bit options value, a byte,
        /// four 32-bit field values, then the inner blocks; the single bytes are read only to move
        /// past them.
        /// </summary>
        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            reader.ReadByte();

            Count = reader.ReadInt32();

            reader.ReadByte();

            Options = (QuestionnaireItemOptions)reader.ReadInt64();

            reader.ReadByte();
            Field = new Field
            {
                Position = reader.ReadInt32(),
                Length = reader.ReadInt32(),
                Fraction = reader.ReadInt32(),
                Options = (FieldOptions)reader.ReadInt32()
            };

            ReadInnerBlocks(reader, blockFactory, argumentFactory);
        }
        
        public virtual IControlBlock Control { get; set; }
    }
}
