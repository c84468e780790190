/*
 * Header block of the file. It reads a parser id, three Unicode strings and an offset that locates
 * the variable table.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Header)]
    internal sealed class HeaderBlock : BlockBase, IHeaderBlock
    {
        public int ParserId { get; private set; }
        public string QuickCodeVersion { get; private set; }
        public string SourceFileName { get; private set; }
        public string ParserVersion { get; private set; }
        public long VariableTablePosition { get; private set; }

        public override BlockType BlockType
        {
            get { return BlockType.Header; }
        }

        protected override void ReadBlockContents(Stream reader,
            IBlockFactory blockFactory, IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            ParserId = reader.ReadInt32();
            QuickCodeVersion = reader.ReadUnicodeString();
            SourceFileName = reader.ReadUnicodeString();
            // ReadInt32 runs before Position is read, so the offset is counted from 4 bytes past
            // the end of the offset field. Example: an offset field at position 100 holding 500
            // gives 500 + 104 + 4 = 608.
            VariableTablePosition = reader.ReadInt32() + reader.Position + 4;
            ParserVersion = reader.ReadUnicodeString();
        }
    }
}
