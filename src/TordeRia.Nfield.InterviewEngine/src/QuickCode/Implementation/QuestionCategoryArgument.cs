/*
 * Holds a question and category pair read from the stream as two 32-bit integers, question number
 * first. LoadFrom does not set the two Id arguments; they can only be assigned through their
 * internal setters.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.IO;
    using TordeRia.Nfield.InterviewEngine.Extensions;
    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.StructuredDocuments;

    [ArgumentDefinition(ArgumentType.QuestionCategory)]
    internal class QuestionCategoryArgument : IQuestionCategoryArgument
    {
        public ArgumentType ArgumentType => ArgumentType.QuestionCategory;

        public void LoadFrom(IDocumentElement<IBlock> loadingParent, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            QuestionNumber = reader.ReadInt32();
            CategoryReference = reader.ReadInt32();
        }

        public int QuestionNumber { get; internal set; }

        public int CategoryReference { get; internal set; }

        public IIdArgument QuestionId { get; internal set; }

        public IIdArgument CategoryReferenceId { get; internal set; }
    }
}
