/*
 * Holds an identifier argument read from the block stream and resolves it on demand to a question
 * number, using the owning questionnaire's id-to-number map. LoadFrom must run before
 * GetQuestionNumber, because LoadFrom creates the lazy lookup that the method reads.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System;
    using System.IO;
    using Helpers;
    using StructuredDocuments;

    [ArgumentDefinition(ArgumentType.Id)]
    internal class IdArgument : IIdArgument
    {
        /// <summary>
        /// Created in LoadFrom. The lookup runs on the first GetQuestionNumber call and its result
        /// is then cached, so mapping entries added after loading are still seen.
        /// </summary>
        private Lazy<int> _questionNumber;

        public TextBlock Id { get; set; }

        public int GetQuestionNumber()
        {
            return this._questionNumber.Value;
        }

        public ArgumentType ArgumentType
        {
            get
            {
                return ArgumentType.Id;
            }
        }

        public void LoadFrom(IDocumentElement<IBlock> loadingParent, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(loadingParent, "loadingParent");
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNull(blockFactory, "blockFactory");
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

            Id = (TextBlock)blockFactory.CreateBlockFromReader(loadingParent.Document, null, reader);

            this._questionNumber = new Lazy<int>(() =>
            {
                int questionNumber = -1;
                // The key is the text of the Id block's first child; an id with no entry gives -1.
                return (loadingParent.Document as Questionnaire).QuestionIdToQuestionNumberMapping.TryGetValue(ToString(),
                    out questionNumber) ? questionNumber : -1;
            });
        }

        public override string ToString()
        {
            return ((SimpleTextBlock)Id.FirstChild).Text;
        }
    }
}
