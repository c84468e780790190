/*
 * Renders add-categories blocks through the shared copy flow: each code from the source is added
 * to the target question's data. InitializeQuestionData is not overridden, so the existing codes
 * are kept and not cleared first.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.AddCategories)]
    sealed class AddCategoriesBlockRenderer : CopyBlockRendererBase
    {
        public AddCategoriesBlockRenderer(IArgumentHelper argumentHelper) : base(argumentHelper)
        {
        }

        internal override void RenderSingleCode(IQuestionData questionData, IChangeHistory changeHistory, int code)
        {
            questionData.AddCode(code, changeHistory);
        }
    }
}
