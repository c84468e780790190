/*
 * Turns a button block inside a question into a user button on the screen. Its identification
 * combines the enclosing question's runtime id with the button value, and its label is evaluated
 * from the block's text argument. A "value;label" constraint is also recorded on the current group
 * builder.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System.Globalization;
    using TordeRia.Nfield.InterviewEngine.QuickCode;

    [BlockRendererDefinition(BlockType.Button)]
    internal sealed class ButtonBlockRenderer : CompoundBlockRendererBase<IButtonBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public ButtonBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            _argumentHelper = argumentHelper;
        }

        protected override bool Render(IButtonBlock block, Nfield.InterviewEngine.InterviewExecution.IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var questionBlock = block.FindTypedParent<IQuestionBlock>();
            var formId = executingBlockContainer.GetRuntimeId(questionBlock);
            // Flag questions get "F1" appended, so a runtime id of X becomes XF1.
            if (questionBlock.QuestionType == QuickCodeQuestionType.Flag)
            {
                formId += "F1";
            }

            var evaluatorContext = context.GetExtension<InterviewExecution.IEvaluatorContext>();
            var label = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Text);
            // For example, a form id of XF1 and a value of 2 give "User-XF1-2".
            var buttonIdentification = string.Format(
                CultureInfo.InvariantCulture, "User-{0}-{1}", formId, block.Value);
            var screenBuilder = context.GetExtension<Builders.IScreenBuilder>();
            // With value 2 and label "Yes", the constraint text is "2;Yes".
            screenBuilder.AddConstraint(
                screenBuilder.CurrentSegmentBuilder.CurrentGroupBuilder,
                ConstraintName.Other,
                string.Format(CultureInfo.InvariantCulture, "{0};{1}", block.Value, label));
            screenBuilder.AddButtons(ButtonDefinition.CreateUserButton(buttonIdentification, label));
            return false;
        }
    }
}
