using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using ProtoBuf;
using System.IO;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// The ProtoInclude tags identify each subtype in serialized data; changing them makes earlier
    /// serialized blocks unreadable.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    [ProtoInclude(1000, typeof(DynamicSimpleTextBlock))]
    [ProtoInclude(1001, typeof(DynamicStyleReferenceBlock))]
    [ProtoInclude(1002, typeof(DynamicTextBlock))]
    internal abstract class DynamicBlockBase : DocumentElementBase<IBlock>, IBlock
    {
        public abstract BlockType BlockType { get; }
        public override IBlock Element => this;
        public override string Name => GetType().Name;
        /// <summary>
        /// Blocks built at runtime have no script line, so -1 is reported.
        /// </summary>
        public int LineNumber => -1;

        public void LoadFrom(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            // Dynamic blocks exist only in memory and are never read from a script stream.
            throw new System.InvalidOperationException("Cannot load a Dynamic block from a stream");
        }

        /// <summary>
        /// -1 on read; setting the value always throws.
        /// </summary>
        public long ExecutionId { get { return -1; } set { throw new System.NotSupportedException(); } }
        /// <summary>
        /// Whitespace only when this block and all of its children are whitespace; by default a
        /// block is not whitespace.
        /// </summary>
        public bool IsWhiteSpace => IsWhitespaceOnly && AllChildrenAreWhitespaceOnly;

        public IBlock FirstChildElement => FirstChild?.Element;

        public IBlock NextSiblingElement => NextSibling?.Element;

        protected virtual bool AllChildrenAreWhitespaceOnly => true;

        protected virtual bool IsWhitespaceOnly => false;

        /// <summary>
        /// A field with zero position, zero length and no options.
        /// </summary>
        public class ZeroField : IField
        {
            /// <summary>
            /// Gets the zero-based index of the first cell of this field in a card or case.
            /// </summary>
            public int Position { get { return 0; } }

            /// <summary>
            /// Gets the number of cells in this field.
            /// </summary>
            public int Length { get { return 0; } }

            /// <summary>
            /// Gets the number of fractional digits in the field, which must be
            /// less than the value of the <see cref="Length"/> property.
            /// </summary>
            public int Fraction { get { return 0; } }

            /// <summary>
            /// Gets the field options.
            /// </summary>
            public FieldOptions Options { get { return FieldOptions.None; } }
        }

        public bool IsExpensive => false;
    }
}
