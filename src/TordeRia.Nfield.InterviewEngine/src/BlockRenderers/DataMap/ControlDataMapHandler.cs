/*
 * Decides, in data-map mode, whether a controlled item is kept for the current loop repetition.
 * The question named in the control statement is looked up, its categories are read from the
 * evaluator context, and the item is excluded only when the current repetition number is higher
 * than the largest category response code. A missing question, a variable or an empty category
 * list all give Include. GetFilter yields no filter in this mode.
 */
using System.Linq;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [EngineMode(EngineMode.DataMap)]
    [Binding(typeof(IControlHandler), Behavior = BindingBehavior.Singleton)]
    internal class ControlDataMapHandler : IControlHandler
    {
        public ControlItemType ExcludeThisItem(IExecutionContext context, IControlBlockHolder controlHolder, IResponseBlock responseBlock, int responseCode)
        {
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var position = context.GetExtension<IPosition>();
            var control = controlHolder.Control;

            // The null-conditional chain gives null when there is no control block, which the next
            // check treats the same as an undefined question.
            int? responseQuestionNumber = control?.VariableOrQuestion.GetQuestionNumber();
            if (!responseQuestionNumber.HasValue || control.VariableOrQuestion == null || responseQuestionNumber == -1)
            {
                // Question is not defined in the control statement OR variable is used
                return ControlItemType.Include;
            }

            var categoriesFromQuestion = evaluatorContext.AllCategories(responseQuestionNumber.Value);
            if (!categoriesFromQuestion.Any())
            {
                return ControlItemType.Include;
            }

            int currentRepetition = position.CurrentRepeat.CurrentRepetition;
            // Example: categories with response codes 1, 2 and 5; repetition 5 is included and
            // repetition 6 is excluded.
            if (currentRepetition > categoriesFromQuestion.Max(c => c.ResponseCode))
            {
                return ControlItemType.Exclude;
            }

            return ControlItemType.Include;
        }

        public string GetFilter(IControlBlockHolder controlHolder, int responseCode, IEvaluatorContext evaluatorContext)
        {
            return null;
        }
    }
}
