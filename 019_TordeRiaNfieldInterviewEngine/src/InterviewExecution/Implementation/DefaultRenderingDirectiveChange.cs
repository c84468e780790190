using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// Undo entry that registers a saved rendering directive for a question type again.
    /// </summary>
    internal sealed class DefaultRenderingDirectiveChange : IChange
    {
        private readonly QuickCodeQuestionType _questionType;
        private readonly string _directive;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultRenderingDirectiveChange"/> class.
        /// </summary>
        /// <param name="questionType">Question type</param>
        /// <param name="directive">Directive</param>
        public DefaultRenderingDirectiveChange(QuickCodeQuestionType questionType, string directive)
        {
            _questionType = questionType;
            _directive = directive;
        }

        /// <summary>
        /// Undoes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        public void Undo(IExecutionContext context)
        {
            Ensure.ArgumentNotNull(context, "context");
            IRenderingDirectivesRegistry renderingDirectivesRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
            // The value captured at creation is written back; the third argument is passed as
            // true.
            renderingDirectivesRegistry.RegisterDirective(_questionType, _directive, true);
        }
    }
}
