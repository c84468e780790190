/*
 * An argument that carries a single field descriptor. LoadFrom hands the reader to
 * Field.ReadFromStreamReader, which also does the null check on the reader.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using TordeRia.Nfield.StructuredDocuments;

    [ArgumentDefinition(ArgumentType.Field)]
    internal class FieldArgument : IFieldArgument
    {
        public ArgumentType ArgumentType
        {
            get { return ArgumentType.Field; }
        }

        /// <summary>
        /// The document element is not used; the whole payload is the four Int32 values of the
        /// field.
        /// </summary>
        public void LoadFrom(IDocumentElement<IBlock> documentElement, IStreamReader reader)
        {
            Field = Implementation.Field.ReadFromStreamReader(reader);
        }

        public IField Field { get; private set; }
    }
}
