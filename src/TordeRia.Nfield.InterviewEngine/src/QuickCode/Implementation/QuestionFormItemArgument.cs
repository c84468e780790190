/*
 * Pairs a question reference with a form-item reference that are set only through internal
 * setters.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [ArgumentDefinition(ArgumentType.QuestionFormItem)]
    internal class QuestionFormItemArgument : IQuestionFormItemArgument
    {
        public IArgument QuestionReference { get; internal set; }
        
        public IArgument FormItemReference { get; internal set; }

        public ArgumentType ArgumentType => ArgumentType.QuestionFormItem;

        /// <summary>
        /// Consumes no bytes, so the stream position is left unchanged.
        /// </summary>
        public void LoadFrom(IDocumentElement<IBlock> loadingParent, System.IO.Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
        }
    }
}
