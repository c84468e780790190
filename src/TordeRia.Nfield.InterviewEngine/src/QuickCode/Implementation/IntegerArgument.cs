/*
 * Reads an integer argument as one Int32 taken straight from the stream; the other LoadFrom
 * parameters are not used.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.IO;
    using InterviewEngine.Extensions;
    using StructuredDocuments;
    using Helpers;

    [ArgumentDefinition(ArgumentType.Integer)]
    internal class IntegerArgument : IIntegerArgument
    {
        public int Value
        {
            get; set;
        }

        public ArgumentType ArgumentType
        {
            get
            {
                return ArgumentType.Integer;
            }
        }

        public void LoadFrom(IDocumentElement<IBlock> loadingParent, Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory)
        {
            // Only the reader is null-checked, because it is the only parameter used.
            Ensure.ArgumentNotNull(reader, "reader");

            Value = reader.ReadInt32();
        }
    }
}
