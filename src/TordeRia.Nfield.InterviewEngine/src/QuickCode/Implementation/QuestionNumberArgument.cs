/*
 * Holds a question number read as one 32-bit integer. QuestionBlock.CreateIfBlock also builds one
 * directly through the internal setter, and LoadFrom leaves QuestionId unset.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.IO;
    using TordeRia.Nfield.InterviewEngine.Extensions;
    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.StructuredDocuments;

    [ArgumentDefinition(ArgumentType.QuestionNumber)]
    internal class QuestionNumberArgument : IQuestionNumberArgument
    {
        public int QuestionNumber { get; internal set; }

        public IIdArgument QuestionId { get; internal set; }

        public ArgumentType ArgumentType => ArgumentType.QuestionNumber;

        public void LoadFrom(IDocumentElement<IBlock> documentElement, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            this.QuestionNumber = reader.ReadInt32();
        }
    }
}
