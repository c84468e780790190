/*
 * Argument describing a form item: its type, its options, its field layout and a category number.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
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

        public void LoadFrom(IDocumentElement<IBlock> documentElement, Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory)
        {
            // Reads 2 bytes of item type, 8 of options, 16 of field data and 4 of category number,
            // 30 bytes in total. Reordering these lines would misread every later value.
            Ensure.ArgumentNotNull(reader, "reader");

            ItemType = (QuickCodeQuestionType)reader.ReadInt16();
            Options = (QuestionnaireItemOptions)reader.ReadInt64();
            this.Field = Implementation.Field.ReadFromStream(reader);
            CategoryNumber = reader.ReadInt32();
        }
    }
}
