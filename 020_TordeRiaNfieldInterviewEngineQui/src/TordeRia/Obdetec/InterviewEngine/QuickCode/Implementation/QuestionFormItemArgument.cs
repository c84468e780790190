using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Argument to an Assignment-block
    /// </summary>
    [ArgumentDefinition(ArgumentType.QuestionFormItem)]
    internal class QuestionFormItemArgument : IQuestionFormItemArgument
    {
        /// <summary> The question number an answer refer to, e.g. 2 in [[NUM2.A4]]</summary>
        public int QuestionNumber { get; internal set; }

        /// <summary>Reference to the item value </summary>
        public int FormItemReference { get; internal set; }

        /// <summary>
        /// Identifies the type of the argument
        /// </summary>
        public ArgumentType ArgumentType
        {
            // Fixed type tag for this argument class.
            get { return ArgumentType.QuestionFormItem; }
        }

        /// <summary>
        /// Load the argument data; reads nothing
        /// </summary>
        /// <param name="loadingParent">Just itself</param>
        /// <param name="reader"></param>
        public void LoadFrom(IDocumentElement<IBlock> loadingParent, IStreamReader reader)
        {
        }
    }
}
