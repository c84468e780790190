/*
 * Reads the document header: a parser id, three Unicode strings and the position of the variable
 * table. ReadBlockContents reads these values in a fixed order. It converts the stored offset for
 * the variable table into a reader position.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Header)]
    internal sealed class HeaderBlock : BlockBase, IHeaderBlock
    {
        public HeaderBlock(IDocument<IBlock> document)
            : base(document)
        {
        }

        public int ParserId { get; private set; }

        public string QuickCodeVersion { get; private set; }

        public string SourceFileName { get; private set; }

        public string ParserVersion { get; private set; }

        public long VariableTablePosition { get; private set; }

        public override BlockType BlockType
        {
            get { return BlockType.Header; }
        }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            ParserId = reader.ReadInt32();
            QuickCodeVersion = reader.ReadUnicodeString();
            SourceFileName = reader.ReadUnicodeString();
            // C# evaluates operands left to right, so Position is taken after the Int32 has been
            // read. For example, an offset of 100 read, ending at position 40, gives 100 + 40 + 4
            // = 144.
            VariableTablePosition = reader.ReadInt32() + reader.Position + 4;
            ParserVersion = reader.ReadUnicodeString();

        }
    }
}
