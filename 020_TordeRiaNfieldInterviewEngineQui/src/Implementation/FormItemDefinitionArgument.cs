/*
 * Decodes a form item's definition from a fixed sequence of stream values. LoadFrom reads the item
 * type, then the option flags, then a field descriptor, then the category number. The order must
 * match the stream exactly, because each read advances the reader.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [ArgumentDefinition(ArgumentType.FormItemDefinition)]
    internal sealed class FormItemDefinitionArgument : IFormItemDefinitionArgument
    {
        public QuickCodeQuestionType ItemType { get; private set; }

        public QuestionnaireItemOptions Options { get; private set; }

        public int CategoryNumber { get; private set; }

        public IField Field { get; private set; }

        public ArgumentType ArgumentType
        {
            get { return ArgumentType.FormItemDefinition; }
        }

        public void LoadFrom(IDocumentElement<IBlock> documentElement, IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // Int16 for the type and Int64 for the options; both are cast to their enums without
            // validation.
            ItemType = (QuickCodeQuestionType)reader.ReadInt16();
            Options = (QuestionnaireItemOptions)reader.ReadInt64();
            // Delegates to Field, which reads four Int32 values before the category number is
            // read.
            Field = Implementation.Field.ReadFromStreamReader(reader);
            CategoryNumber = reader.ReadInt32();
        }
    }
}
