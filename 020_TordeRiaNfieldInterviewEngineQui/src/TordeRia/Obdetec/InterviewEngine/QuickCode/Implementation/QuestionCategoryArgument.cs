using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// One category in a category list, either in a text or in a filter.
    /// E.g. in the text "Hello, I am [NUM2.HELP.TABLE4[?]] but you can call me [4,0,1].";
    /// NUM2.HELP.TABLE4[?] and [4,0,1] are both categories
    /// </summary>
    [ArgumentDefinition(ArgumentType.QuestionCategory)]
    internal class QuestionCategoryArgument : IQuestionCategoryArgument
    {
        /// <summary>
        /// Returns a argument type identificator
        /// </summary>
        public ArgumentType ArgumentType
        {
            // Fixed type tag for this argument class.
            get { return ArgumentType.QuestionCategory; }
        }

        /// <summary>
        /// Loads the contents of the category
        /// </summary>
        public void LoadFrom(IDocumentElement<IBlock> loadingParent, IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader,"reader");
            // Two 32-bit integers are read: question number first, then category reference.
            QuestionNumber = reader.ReadInt32();
            CategoryReference = reader.ReadInt32();
        }

        /// <summary>
        /// Gets the number of the question containing the category
        /// For example "A2." in "NUM2.A2.OTHER EXCEPT"
        /// </summary>
        public int QuestionNumber { get; private set; }

        /// <summary>
        /// Get the Reference on category. For example "15" in DK.CATEGORIES[F15]
        /// </summary>
        public int CategoryReference { get; private set; }
    }
}
