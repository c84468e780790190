/*
 * Defines only the per-code step of a copy-style block: each code passed in is removed from the
 * question data and recorded in the given change history.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using QuickCode;
    using InterviewExecution;

    [BlockRendererDefinition(BlockType.RemoveCategories)]
    internal sealed class RemoveCategoriesBlockRenderer : CopyBlockRendererBase
    {
        public RemoveCategoriesBlockRenderer(IArgumentHelper argumentHelper)
            : base(argumentHelper)
        {
        }

        /// <inheritdoc/>
        internal override void RenderSingleCode(IQuestionData questionData, IChangeHistory changeHistory, int code)
        {
            questionData.RemoveCode(code, changeHistory);
        }
    }
}
