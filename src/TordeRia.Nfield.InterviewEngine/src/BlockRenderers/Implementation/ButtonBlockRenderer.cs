/*
 * Renders a user-defined button for the question that contains it. The button's text and rounded
 * integer value are evaluated first. A UserButton constraint is then added to the current group of
 * the current segment, and a user button is added whose parameter combines the question's runtime
 * id with the value. When the question found for validation is a Form question, "F1" is appended
 * to the runtime id. The method returns false and does not walk child blocks.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;

    using TordeRia.Nfield.InterviewEngine.Builders;
    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using TordeRia.Nfield.InterviewEngine.QuickCode;

    [BlockRendererDefinition(BlockType.Button)]
    internal sealed class ButtonBlockRenderer : CompoundBlockRendererBase<IButtonBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        private readonly IBlockFinder _blockFinder;

        public ButtonBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper, IBlockFinder blockFinder) : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, nameof(argumentHelper));

            _argumentHelper = argumentHelper;
            _blockFinder = blockFinder;
        }

        protected override Task<bool> RenderAsync(IButtonBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            // The button belongs to the nearest question ancestor, and that question's runtime id
            // ties the button to its answer.
            var question = block.FindTypedParent<IQuestionBlock>();
            var questionRuntimeId = executingBlockContainer.GetRuntimeId(question);
            // This lookup is used only to check the question type and decide whether to add the
            // Form suffix.
            var questionForValidationContext = _blockFinder.FindQuestion(question, question.QuestionNumber, null, true);

            if (questionForValidationContext.QuestionType == QuickCodeQuestionType.Form)
            {
                // For example, runtime id "Q3" becomes "Q3F1" for a Form question.
                questionRuntimeId += "F1";
            }

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var buttonText = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Text);
            var buttonValue = _argumentHelper.GetRoundedIntegerArgumentValue(evaluatorContext, block.Value);

            // With runtime id "Q3" and value 2, the parameter is "User-Q3-2". InvariantCulture
            // keeps the number free of culture-specific formatting.
            var constraintParameter = string.Format(CultureInfo.InvariantCulture, "User-{0}-{1}", questionRuntimeId, buttonValue);
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var currentSegmentBuilder = screenBuilder.CurrentSegmentBuilder;
            // The constraint text is value and text joined by a semicolon, for example "2;Yes",
            // and it goes on the current group builder of the current segment.
            currentSegmentBuilder.AddConstraint(currentSegmentBuilder.CurrentGroupBuilder, ConstraintName.UserButton, string.Format(CultureInfo.InvariantCulture, "{0};{1}", buttonValue, buttonText));
            currentSegmentBuilder.AddButtons(new[] { ButtonDefinition.CreateUserButton(constraintParameter, buttonText) });

            return Task.FromResult(false);
        }
    }
}
