/*
 * Renders a question block into the screen being built. It opens a segment for the question,
 * renders its rendering directives and options, and renders the relevant sub-blocks. A renderer
 * chosen by question type then registers the input items. If input items exist, the segment is
 * finished with buttons, a display order and answer data; otherwise the segment is removed. All
 * shared state comes from extensions fetched from the execution context: screen builder, position,
 * answer history and directives registry. For that reason the order of steps in RenderAsync
 * matters. The segment builder must exist before anything is written into it, and it is cleared at
 * the end. A question with no block or matrix ancestor is a single question, and only single
 * questions move the interview position and add to the screen count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Rendering reports true only when the question keeps its segment, that is, it registered
    /// input items or is of the Empty type. Dummy or whitespace questions and removed segments
    /// report false.
    /// </summary>
    [BlockRendererDefinition(BlockType.Question)]
    internal class QuestionBlockRenderer : CompoundBlockRendererBase<IQuestionBlock>
    {
        #region Fields

        protected readonly IBlockFinder _blockFinder;
        protected readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IPerformanceMeter _performanceMeter;
        /// <summary>
        /// Child block types rendered when the question sits inside a matrix;
        /// HandleBlocksRelevantForMatrixAsync does not render any other child type.
        /// </summary>
        private static readonly BlockType[] _relevantBlockTypesForMatrix =
        {
            BlockType.Response,
            BlockType.UseCategoryListReference,
            BlockType.CategoryListReference,
            BlockType.Properties
        };

        #endregion

        #region Ctor

        public QuestionBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IBlockFinder blockFinder,
            IExpressionEvaluator expressionEvaluator, IPerformanceMeter performanceMeter)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            Ensure.ArgumentNotNull(performanceMeter, "performanceMeter");

            _blockFinder = blockFinder;
            _expressionEvaluator = expressionEvaluator;
            _performanceMeter = performanceMeter;
        }

        #endregion

        /// <summary>
        /// Walks the children of a Language question. Var and Properties children are always
        /// rendered; a child with a list-block ancestor is rendered outside a matrix, or inside one
        /// only when it is a Response block.
        /// </summary>
        private Task HandleListReferenceBlockAsync(IQuestionBlock block, IExecutionContext context, bool isPartOfMatrix, System.Threading.CancellationToken cancellationToken)
        {
            var executeOnChildren = context.GetExtension<IExecuteOnChildren>();
            return executeOnChildren.ExecuteAsync(block, async subBlock =>
            {
                // Example: inside a matrix, a non-Response child under a list is skipped while a
                // Response under a list is rendered; outside a matrix both are rendered.
                if (((!isPartOfMatrix || subBlock.Element.BlockType == BlockType.Response) && subBlock.Element.FindTypedParent<IListBlock>() != null) || subBlock.Element.BlockType == BlockType.Var || subBlock.Element.BlockType == BlockType.Properties)
                {
                    var renderer = BlockRendererRegistry.GetRendererForBlockType(subBlock.Element.BlockType);
                    await renderer.RenderAsync(subBlock.Element, context, cancellationToken);
                }
                // A CategoryListReference answers the walker with Continue while every other child
                // answers ContinueOnSameLevel, so IExecuteOnChildren receives different results
                // for the two.
                if (subBlock.Element.BlockType == BlockType.CategoryListReference)
                {
                    return ChildExecuteResult.Continue;
                }
                return ChildExecuteResult.ContinueOnSameLevel;
            }, null, cancellationToken);
        }

        protected override async Task<bool> RenderAsync(IQuestionBlock block, IExecutionContext context, System.Threading.CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // The meter label is formatted with the invariant culture, so it does not vary with
            // the current culture.
            await _performanceMeter.StartAsync(string.Format(CultureInfo.InvariantCulture, "Process quickcode for question: {0}", block.QuestionNumber), cancellationToken);

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();

            var answerHistory = context.GetExtension<IAnswerHistory>();
            // The answer is collected before the renderer check below, so dummy and whitespace
            // questions are also passed to CollectAnswer.
            answerHistory.CollectAnswer(executingBlockContainer.GetRuntimeId(block));

            // Dummy and whitespace questions return false here, before any segment, filter reset
            // or position change happens.
            var renderer = DetermineRenderer(block);
            if (renderer == null)
            {
                return false;
            }

            // Opens the segment that every later step writes into through CurrentSegmentBuilder;
            // it must come before directives, sub-blocks and input items.
            await InitializeBuilderAndPositionAsync(block, context, cancellationToken);
            IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();

            var directivesRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
            // Resets the local directive before this question's directive and options blocks
            // render, ahead of the lookup by question type below.
            directivesRegistry.SetLocalDirective(null);

            await RenderUiRenderAndOptionsAsync(block, context, cancellationToken);

            var directive = directivesRegistry.GetDirectiveForQuestionType(block.QuestionType);
            screenBuilder.CurrentSegmentBuilder.CurrentRenderingDirectivesContainer.Directive = directive;
            // The cast yields null when the question block does not implement IControlBlockHolder.
            screenBuilder.CurrentSegmentBuilder.ControlledBy = block as IControlBlockHolder;

            screenBuilder.CurrentSegmentBuilder.AddScriptId(block.Id);

            // Sub-blocks are handled before the type renderer registers input items, and
            // HaveInputItemsBeenRegistered is read only after both have run.
            await HandleAllSubBlocksAsync(block, context, cancellationToken);

            renderer.RenderInputItems(block, context);

            // Empty questions count as having input even with nothing registered; any other type
            // with no registered input items loses its segment.
            var haveInputItems = block.QuestionType == QuickCodeQuestionType.Empty ||
                                 screenBuilder.CurrentSegmentBuilder.HaveInputItemsBeenRegistered;
            if (haveInputItems)
            {
                CreateJavaScriptFilter(block, context);
                RenderQuestion(block, context, renderer);
            }
            else
            {
                screenBuilder.RemoveCurrentSegment();

                // Only single questions moved the position in InitializeBuilderAndPositionAsync,
                // so only they undo it when their segment is dropped.
                if (IsSingleQuestion(block))
                {
                    context.GetExtension<IPosition>().Undo();
                }
            }

            // Clearing the builder keeps later renderers from writing into this question's
            // segment; QuestionPropertiesRenderer, for one, does nothing when it is null.
            screenBuilder.CurrentSegmentBuilder = null;

            return haveInputItems;
        }

        private void CreateJavaScriptFilter(IQuestionBlock block, IExecutionContext context)
        {
            // Only a question whose direct parent is a Filter block gets a client-side filter; any
            // other parent leaves the segment unchanged.
            var canDeriveQuestionFromValue = block.Parent as IDocumentElement<IBlock>;
            if (canDeriveQuestionFromValue == null ||
                canDeriveQuestionFromValue.Element.BlockType != BlockType.Filter)
            {
                return;
            }
            var ifElement = canDeriveQuestionFromValue.Element as IIfBlock;
            var context2 = context.GetExtension<IEvaluatorContext>();
            var result = _expressionEvaluator.EvaluateArgument(ifElement.Condition, context2);
            // A defined result means the condition was settled during evaluation, so no filter is
            // attached; only an undefined result is passed on to the segment.
            if (result.IsDefined)
            {
                return;
            }
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var directivesContainer = screenBuilder.CurrentSegmentBuilder.CurrentRenderingDirectivesContainer;
            // The raw condition is kept on the segment, and its JavaScript form becomes an
            // "expression" option.
            screenBuilder.CurrentSegmentBuilder.Filter = ifElement.Condition;

            var filter = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("expression", result.JavaScriptRepresentation)
            };
            if (directivesContainer.Options != null)
            {
                // Concat puts the expression pair ahead of any existing options; with no options,
                // the one-item list is used alone.
                directivesContainer.Options = filter.Concat(directivesContainer.Options);
            }
            else
            {
                directivesContainer.Options = filter;
            }
        }

        /// <summary>
        /// Renders the rendering-directive constraint first and then the rendering-options
        /// constraint, skipping whichever is absent; RenderAsync calls this right after resetting
        /// the local directive.
        /// </summary>
        protected async Task RenderUiRenderAndOptionsAsync(IInputItemConstraintContainer container, IExecutionContext context,
            System.Threading.CancellationToken cancellationToken)
        {
            var renderingDirective = container.GetConstraint<IRenderingDirectiveBlock>(InputItemConstraintType.RenderingDirective);
            if (renderingDirective != null)
            {
                await RenderBlockAsync(context, renderingDirective, cancellationToken);
            }
            var renderingOptions = container.GetConstraint<IUserInterfaceOptionsBlock>(InputItemConstraintType.RenderingOptions);
            if (renderingOptions != null)
            {
                await RenderBlockAsync(context, renderingOptions, cancellationToken);
            }
        }

        /// <summary>
        /// Looks up the renderer by the block's type and delegates to it; the boolean result is not
        /// used by the callers here.
        /// </summary>
        private Task RenderBlockAsync(IExecutionContext context, IDocumentElement<IBlock> blockToRender, System.Threading.CancellationToken cancellationToken)
        {
            var renderer = BlockRendererRegistry.GetRendererForBlockType(blockToRender.Element.BlockType);
            return renderer.RenderAsync(blockToRender.Element, context, cancellationToken);
        }

        protected async Task HandleAllSubBlocksAsync(IQuestionBlock block, IExecutionContext context, System.Threading.CancellationToken cancellationToken)
        {
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            // The blocks walked may belong to a base question, found by question number and the
            // current language, rather than to the block itself.
            var blockToHandle = _blockFinder.FindQuestionOrBaseQuestion(block, block.QuestionNumber, variableValuesHelper.CurrentLanguage, false);

            // Inside a matrix only the types in _relevantBlockTypesForMatrix are rendered;
            // otherwise HandleSubBlocksAsync handles the children.
            var isPartOfMatrix = block.FindTypedParent<IMatrixBlock>() != null;
            if (isPartOfMatrix)
            {
                await HandleBlocksRelevantForMatrixAsync(blockToHandle, context, cancellationToken);
            }
            else
            {
                await HandleSubBlocksAsync(blockToHandle, context, cancellationToken);
            }

            // Usercontent can include Variable references, Properties or LoopControl. These are not displayed on the screen, thus
            // they need special handling here, just as in the CategoryListReference expansion done for the language list item.
            if (blockToHandle.QuestionType == QuickCodeQuestionType.Language)
            {
                // This is passed blockToHandle, so the list expansion walks the same sub-blocks
                // that were handled above.
                await HandleListReferenceBlockAsync(blockToHandle, context, isPartOfMatrix, cancellationToken);
            }
        }

        private static bool IsRelevantForMatrix(IBlock block)
        {
            return _relevantBlockTypesForMatrix.Contains(block.BlockType);
        }

        private async Task HandleBlocksRelevantForMatrixAsync(ICompoundBlock block, IExecutionContext context, System.Threading.CancellationToken cancellationToken)
        {
            var executeOnChildren = context.GetExtension<IExecuteOnChildren>();
            // Each relevant child is rendered and answered with Continue; other children get
            // ContinueOnSameLevel and are not rendered.
            await executeOnChildren.ExecuteAsync(block, async subBlock =>
            {
                if (IsRelevantForMatrix(subBlock.Element))
                {
                    var renderer = BlockRendererRegistry.GetRendererForBlockType(subBlock.Element.BlockType);
                    await renderer.RenderAsync(subBlock.Element, context, cancellationToken);
                    return ChildExecuteResult.Continue;
                }
                return ChildExecuteResult.ContinueOnSameLevel;
            }, null, cancellationToken);
        }

        /// <summary>
        /// renders question with its input items to a segment.
        /// </summary>
        /// <param name="block">interpreted block</param>
        /// <param name="context">execution context</param>
        /// <param name="renderer"></param>
        private static void RenderQuestion(IQuestionBlock block, IExecutionContext context, IQuestionTypeInputItemRenderer renderer)
        {
            var answerHistory = context.GetExtension<IAnswerHistory>();
            var randomizer = context.GetExtension<IRandomizer>();
            // Resuming is stopped only for a single question with no current answer; questions
            // inside a block or matrix leave the resumer as it is.
            if (answerHistory.Current == null && IsSingleQuestion(block))
            {
                // no old answers available i.e., no resume
                var interviewResumer = context.GetExtension<IInterviewResumer>();
                interviewResumer.StopResuming();
            }

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            // The buttons depend on whether this segment is the first in its block; Clear is added
            // for non-Empty questions.
            var buttons = GetAvailableButtons(block, context, screenBuilder.CurrentSegmentBuilder.IsFirstInBlock);
            // The segment builder also generates the display order, drawing on the context's
            // randomizer; the list is applied to the main data item below.
            List<int> displayOrder = ((IDisplayOrderGenerator)screenBuilder.CurrentSegmentBuilder).GenerateDisplayOrder(randomizer).ToList();
            screenBuilder.CurrentSegmentBuilder.AddButtons(buttons);

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var field = executingBlockContainer.GetCurrentRecordPosition(block);

            var position = context.GetExtension<IPosition>();
            var interviewQuestionData = context.GetExtension<IInterviewQuestionData>();
            var runtimeId = executingBlockContainer.GetRuntimeId(block);
            bool isMultipleAnswer = block.Options.HasFlag(QuestionnaireItemOptions.MultipleAnswer);
            // Codes questions add an extra data item before the main one, with an id of the
            // runtime id plus "-m" (X becomes X-m). Its field is the MultiBlock's record position,
            // or a new Field when there is no MultiBlock.
            if (block.QuestionType == QuickCodeQuestionType.Codes)
            {
                IField multiField = block.MultiBlock == null
                    ? new Field()
                    : executingBlockContainer.GetCurrentRecordPosition(block.MultiBlock);
                var multiQuestionData = renderer.CreateDataItem($"{runtimeId}-m", multiField, block.QuestionType, isMultipleAnswer);
                interviewQuestionData.Add(multiQuestionData, position.Current.ChangeHistory);
            }
            var questionData = renderer.CreateDataItem(runtimeId, field, block.QuestionType, isMultipleAnswer);
            // A display order is applied only when one was generated and the renderer returned a
            // data item.
            if (questionData != null && displayOrder.Any())
            {
                questionData.SetDisplayOrder(displayOrder);
            }
            interviewQuestionData.Add(questionData, position.Current.ChangeHistory);

            // Write effective repetition number
            if (block.FindTypedParent<IMatrixBlock>() != null)
            {
                var evaluatorContext = context.GetExtension<IEvaluatorContext>();
                // The repetition comes from the evaluator context, so it is the matrix iteration
                // being rendered at this moment.
                screenBuilder.CurrentSegmentBuilder.MatrixRepetitionNumber = evaluatorContext.CurrentRepeat.CurrentRepetition;
            }

            if (IsSingleQuestion(block))
            {
                // Only single questions add to the screen count.
                position.CurrentScreenCount++;
            }
        }

        private static bool IsSingleQuestion(IBlock block)
        {
            // A question is single when it has neither a BlockBlock nor a matrix ancestor at any
            // level.
            return block.FindTypedParent<IBlockBlock>() == null &&
                   block.FindTypedParent<IMatrixBlock>() == null;
        }

        /// <summary>
        /// Initializes the screen-builder, segments and group, if defined sets the 
        /// position to screen-builder and clears filters.
        /// </summary>
        /// <param name="block">interpreted block</param>
        /// <param name="context">execution context</param>
        private static async Task InitializeBuilderAndPositionAsync(IInputItem block, IExecutionContext context, System.Threading.CancellationToken cancellationToken)
        {
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var position = context.GetExtension<IPosition>();
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var runtimeId = executingBlockContainer.GetRuntimeId(block);

            // The filter should have to be needed for the question alone only, as one question holds the filter,
            // so clear them here and add filters further down to avoid that other questions in the builder inherit
            // the filters unintentionally.
            var filterHelper = context.GetExtension<IFilterHelper>();
            filterHelper.Clear();

            // The segment is keyed by the question's runtime id and starts with one text-only
            // group.
            var segmentBuilder = screenBuilder.AddSegmentBuilder(runtimeId);

            segmentBuilder.AddGroupBuilder(GroupContentType.TextOnly, "text question");

            segmentBuilder.CurrentQuestionOptions = block.Options;

            if (block.QuestionType == QuickCodeQuestionType.Empty)
            {
                // The options are an enum value copied into the segment, so NoAnswerAllowed is
                // added there and not to the block's own options.
                segmentBuilder.CurrentQuestionOptions |= QuestionnaireItemOptions.NoAnswerAllowed;
            }

            if (IsSingleQuestion(block))
            {
                // The position is set only for single questions, with the current screen id;
                // RenderAsync undoes this when the segment is removed.
                await position.SetCurrentAsync(new PositionItem { Block = block, ScreenId = screenBuilder.ScreenId }, cancellationToken);
            }
        }

        /// <summary>
        /// Returns null for dummy and whitespace questions, which RenderAsync treats as nothing to
        /// render; otherwise the registry supplies the renderer for the question type.
        /// </summary>
        private IQuestionTypeInputItemRenderer DetermineRenderer(IQuestionBlock block)
        {
            if (block.IsDummy)
            {
                // dummy blocks are put inside blocks with BlockBlock when the QC has
                // hierarchically lower qid than the BlockBlock:
                // dummy block will not have a screen or a segment
                return null;
            }

            // Ignore whitespace-only questions - they are also not allowed in the editor (NFIELD-10462)
            if (block.IsWhiteSpace)
            {
                return null;
            }

            var questionTypeInputItemRenderer = BlockRendererRegistry.GetRendererForQuestionType(block.QuestionType);

            return questionTypeInputItemRenderer;
        }

        private static IEnumerable<ButtonDefinition> GetAvailableButtons(IQuestionBlock block, IExecutionContext context, bool isFirstInBlock)
        {
            ICollection<ButtonDefinition> result = context.GetAvailableButtons(isFirstInBlock);
            // Clear is appended to the context's list only for non-Empty questions, and only when
            // the survey allows that button.
            if (block.QuestionType != QuickCodeQuestionType.Empty && context.Survey.CanShowButton(ButtonDefinition.Clear))
            {
                result.Add(ButtonDefinition.Clear);
            }
            return result;
        }
    }
}
