/*
 * Reads a record block made of an optional field argument followed by an optional file-name
 * argument. Each part is read only while bytes remain, so an empty body leaves both null and a
 * field-only body leaves FileName null.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.IO;
    using TordeRia.Nfield.InterviewEngine.Extensions;
    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Record)]
    internal sealed class RecordBlock : CompoundBlockBase, IRecordBlock
    {
        public IField Field { get; private set; }

        public IArgument FileName { get; private set; }

        public override BlockType BlockType => BlockType.Record;

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            if (reader.IsAtEndOfStream())
            {
                return;
            }

            // The cast throws InvalidCastException if the first argument is not a field argument.
            var fieldArgument = (IFieldArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

            Field = fieldArgument.Field;

            if (reader.IsAtEndOfStream())
            {
                return;
            }

            FileName = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
    }
}
