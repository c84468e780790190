/*
 * Drives repeat blocks as a loop over their child blocks; RenderAsync does nothing, and the
 * looping happens in NextBlockAsync, which picks the block that follows. On the first call, with
 * CurrentOrder at 0, it activates the executing repeat, records that in the change history and
 * sets the iteration order. On later calls it records an order change instead. Each call then
 * advances CurrentOrder past iterations that the control handler excludes or that lack a control
 * category. It returns the first child for the next kept iteration, or deactivates the repeat and
 * returns the next sibling when none remain.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Repeat)]
    internal class RepeatBlockRenderer : CompoundBlockRendererBase<IRepeatBlock>
    {
        private readonly IControlHandler _controlHandler;
        protected readonly IChangeFactory _changeFactory;

        public RepeatBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IControlHandler controlHandler, IChangeFactory changeFactory)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(controlHandler, "controlHandler");
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _controlHandler = controlHandler;
            _changeFactory = changeFactory;
        }

        protected override Task<bool> RenderAsync(IRepeatBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IRepeatBlock block, IExecutionContext context, 
            bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");
             
            // A repeat with no children has nothing to iterate, so it is passed over without
            // touching the executing repeat or the change history.
            if (block.FirstChild == null)
            {
                return Task.FromResult(block.NextSibling);
            }

            var position = context.GetExtension<IPosition>();
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var executedRepeat = executingBlockContainer.GetExecutingBlock(block.ExecutionId);
            // The same executing block is used through two views: the general members such as
            // CurrentOrder, and the IExecutingRepeat members for activation, ordering and ending.
            var executingRepeat = (IExecutingRepeat) executedRepeat;
            executedRepeat.LineNumber = block.LineNumber;
           
            // CurrentOrder 0 marks a repeat that has not started; any other value means an earlier
            // iteration is being left.
            if (executedRepeat.CurrentOrder == 0)
            {
                if (block.IsRunningSimulation)
                {
                    CalculatePossibleIterations(block, context, executingRepeat);
                }

                // activate repeat
                position.Current.ChangeHistory.Add(_changeFactory.CreateRepeatActivateChange(executedRepeat));
                // ActivateRepeat receives the repeat that was current until now, and this repeat
                // then becomes current; at the end, the value returned by Deactivate is put back
                // as the current repeat.
                executingRepeat.ActivateRepeat(position.CurrentRepeat);

                // set order (optionally randomized). This also positions at first repeated block.
                executingRepeat.SetOrder(block.Count, block, context.GetExtension<IRandomizer>());

                position.CurrentRepeat = executedRepeat;
            }
            else
            {
                // Records the order held before this call advances it.
                position.Current.ChangeHistory.Add(_changeFactory.CreateOrderChange(executedRepeat, executedRepeat.CurrentOrder));
            }

            // If the repeat has already ended, no further iteration is tried and control goes
            // straight to deactivation.
            if (!executingRepeat.HasRepeatEnded)
            {
                var controlBlockHolder = block as IControlBlockHolder;
                // Example: with Count 3 and CurrentOrder 1, orders 2 and then 3 are tried; if both
                // are rejected, CurrentOrder ends at 3 and the repeat is deactivated.
                while (executedRepeat.CurrentOrder < block.Count)
                {
                    executedRepeat.CurrentOrder++;
                    // The checks receive CurrentRepetition, not CurrentOrder. An iteration is kept
                    // only if the control handler does not return Exclude and no missing category
                    // forces a skip.
                    if (_controlHandler.ExcludeThisItem(context, controlBlockHolder, null, executedRepeat.CurrentRepetition)
                        != ControlItemType.Exclude && !SkipMissingControlCategory(block, context,
                        executedRepeat.CurrentRepetition))
                    {
                        return Task.FromResult(block.FirstChild);
                    }
                }
            }

            // track repeat-change that ends the repeat iterations
            position.Current.ChangeHistory.Add(_changeFactory
                .CreateRepeatDeactivateChange(executedRepeat, executingRepeat.RepeatNumbers));

            // deactivate repeat
            position.CurrentRepeat = executedRepeat.Deactivate();
            return Task.FromResult(block.NextSibling);
        }

        /// <summary>
        /// Counts, for a simulation run, how many of the repetitions 1 to Count pass the same two
        /// checks used while iterating. The counter is reset first so the count does not build up.
        /// Example: with Count 4 and only repetition 2 excluded, the result is 3.
        /// </summary>
        private void CalculatePossibleIterations(IRepeatBlock block, IExecutionContext context, IExecutingRepeat executingRepeat)
        {
            var controlHolder = block as IControlBlockHolder;
            executingRepeat.NumberOfPossibleIterations = 0;

            for (int i = 1; i <= block.Count; i ++)
            {
                if (_controlHandler.ExcludeThisItem(context, controlHolder, null, i) != ControlItemType.Exclude &&
                    !SkipMissingControlCategory(block, context, i))
                {
                    executingRepeat.NumberOfPossibleIterations++;
                }
            }
        }

        /// <summary>
        /// Returns true only when skipping of missing categories applies and the evaluator context
        /// finds no category for the control question at this repetition. Without a control block,
        /// the lookup uses question number -1.
        /// </summary>
        protected bool SkipMissingControlCategory(IRepeatBlock block, IExecutionContext context, int repetition)
        {
            if (!SkippingMissingControlCategories(block))
            {
                return false;
            }

            var controlBlock = (block as IControlBlockHolder).Control;
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var questionNumber = controlBlock != null ? controlBlock.VariableOrQuestion.GetQuestionNumber() : -1;
            var category = evaluatorContext.FindCategory(questionNumber, repetition);
            return category == null;
        }

        /// <summary>
        /// Skipping applies when the block asks for it through SkipMissingCategories or has a
        /// default control on a question number. The method is virtual so derived renderers can
        /// replace this rule.
        /// </summary>
        protected virtual bool SkippingMissingControlCategories(IRepeatBlock block)
        {
            if (block.SkipMissingCategories)
            {
                return true;
            }

            return IsRepeatWithDefaultControl(block);
        }

        /// <summary>
        /// A default control is one whose argument is a question number and whose control type is
        /// Default; a repeat with no control never qualifies.
        /// </summary>
        private static bool IsRepeatWithDefaultControl(IRepeatBlock block)
        {
            var control = block.Control;
            if (control == null)
            {
                return false;
            }

            return control.VariableOrQuestion.ArgumentType == ArgumentType.QuestionNumber &&
                   control.ControlType.ControlType == ControlType.Default;
        }
    }
}
