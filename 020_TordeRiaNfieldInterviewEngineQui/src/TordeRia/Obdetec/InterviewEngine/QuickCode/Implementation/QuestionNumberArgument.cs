using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Represents a question number in a QuickCode
    /// </summary>
    [ArgumentDefinition(ArgumentType.QuestionNumber)]
    internal class QuestionNumberArgument: IQuestionNumberArgument
    {
        /// <summary> The question number in a QuickCode</summary>
        public int QuestionNumber { get; internal set; }

        /// <summary>
        /// Returns a argument type identificator
        /// </summary>
        public ArgumentType ArgumentType
        {
            // Fixed type tag for this argument class.
            get { return ArgumentType.QuestionNumber; }
        }

        /// <summary>
        /// Loads the contents of the argument from a stream
        /// </summary>
        /// <param name="documentElement">The parent element. Passed not used by this implementation</param>
        /// <param name="reader">A IStreamReader</param>
        public void LoadFrom(IDocumentElement<IBlock> documentElement, IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader,"reader");
            // Reads a single 32-bit question number.
            QuestionNumber = reader.ReadInt32();
        }
    }
}
