using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    /// <summary>
    /// The defintion attribute for question input item renderers.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class QuestionInputItemRendererDefinitionAttribute : System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuestionInputItemRendererDefinitionAttribute"/> class.
        /// </summary>
        /// <param name="questionType">Type of the question.</param>
        public QuestionInputItemRendererDefinitionAttribute(QuickCodeQuestionType questionType)
        {
            // AllowMultiple lets one input item renderer class register for several question
            // types.
            this.QuestionType = questionType;
        }

        /// <summary>
        /// Gets the type of the question.
        /// </summary>
        /// <value>
        /// The type of the question.
        /// </value>
        public QuickCodeQuestionType QuestionType { get; private set; }
    }
}
