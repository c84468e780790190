/*
 * Decides whether an answer code is hidden by a control attached to its holder. It checks whether
 * the control question's answer for that code is exactly "1". Allow hides codes that are not
 * selected, and Exclude hides codes that are selected. No holder, no control, or any other control
 * type keeps the item.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using Expression;
    using QuickCode;
    using TordeRia.DependencyInjection;

    [Binding(typeof(IControlHandler), Behavior = BindingBehavior.Singleton)]
    internal class ControlHandler : IControlHandler
    {
        public bool ExcludeThisItem(IControlBlockHolder controlHolder, string answerCode, InterviewExecution.IEvaluatorContext evaluatorContext)
        {
            if (controlHolder == null)
            {
                return false;
            }

            var controlBlock = controlHolder.Control;
            if (controlBlock == null)
            {
                return false;
            }

            var code = new CodeExpressionEvaluatorResult(new StringExpressionEvaluatorResult(answerCode), null);
            // Only the exact string "1" counts as selected. Any other value, including null, means
            // not selected.
            var selected = evaluatorContext.GetAnswer(controlBlock.ControlQuestion.QuestionNumber, code) == "1";
            switch (controlBlock.ControlType.ControlType)
            {
                case ControlType.Allow:
                    if (!selected)
                    {
                        return true;
                    }

                    break;
                case ControlType.Exclude:
                    if (selected)
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }
    }
}
