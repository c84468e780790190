/*
 * Builds the next interview screen by walking blocks from a starting point. Each public entry
 * picks the start block (current position, previous or next position, or an end page) and stamps
 * the resulting screen with a navigation history order. The shared walk asks each block's renderer
 * whether it produces a screen; if not, it asks for the next block, climbing to parent blocks when
 * a child sequence runs out, until a screen is built or nothing is left. Three metric loggers
 * count and time block executions, expression evaluations and expensive blocks. The walk throws
 * ExceededMetricThresholdException when the block or expensive-block count reaches its kill limit.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class ScreenRenderer : ExecutionContextExtensionBase<IScreenRenderer>, IScreenRenderer
    {
        /// <summary>
        /// Lazily cached extension references, filled by the properties at the end of the class;
        /// Detach resets only _position and _answerHistory.
        /// </summary>
        private IPosition _position;
        private IAnswerHistory _answerHistory;
        private INavigationHistory _navigationHistory;
        private IInterviewResumeState _interviewResumeState;
        private IInterviewingDebugLogging _interviewingDebugLogging;
        private readonly IBlockRendererRegistry _blockRendererRegistry;
        private readonly IScreenBuilderFactory _screenBuilderFactory;
        private readonly IPerformanceMeter _performanceMeter;
        private readonly IInterviewingMetrics _interviewingMetrics;
        private readonly IOrientationProvider _orientationProvider;
        private readonly IBlockFinder _blockFinder;
        /// <summary>
        /// Cached result of HasInitSection, where null means not yet computed; nothing in this
        /// class resets it once set.
        /// </summary>
        private bool? _hasInitSection;

        /// <summary>
        /// No-op metric sink, used for the block execution logger when the caller does not want
        /// block counts logged.
        /// </summary>
        private readonly Func<IInterviewContext, int, long, Task> DoNothing = (_, __, ___) => Task.CompletedTask;
        /// <summary>
        /// Reads and writes the execution context's current block, so renderers called during the
        /// walk see the block being handled.
        /// </summary>
        private IBlock CurrentBlock { get => ExecutionContext.CurrentBlock; set => ExecutionContext.CurrentBlock = value; }

        public ScreenRenderer
        (
            IBlockRendererRegistry blockRendererRegistry,
            IScreenBuilderFactory screenBuilderFactory,
            IPerformanceMeter performanceMeter,
            IInterviewingMetrics interviewingMetrics,
            IOrientationProvider orientationProvider,
            IBlockFinder blockFinder
        )
        {
            Ensure.ArgumentNotNull(blockRendererRegistry, "blockRendererRegistry");
            Ensure.ArgumentNotNull(screenBuilderFactory, "screenBuilderFactory");
            Ensure.ArgumentNotNull(performanceMeter, "performanceMeter");
            Ensure.ArgumentNotNull(interviewingMetrics, "interviewingMetrics");
            Ensure.ArgumentNotNull(orientationProvider, "orientationProvider");
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");

            _blockRendererRegistry = blockRendererRegistry;
            _screenBuilderFactory = screenBuilderFactory;
            _performanceMeter = performanceMeter;
            _interviewingMetrics = interviewingMetrics;
            _orientationProvider = orientationProvider;
            _blockFinder = blockFinder;
        }

        /// <summary>
        /// Re-renders from the block at the current position without moving; the screen reuses the
        /// current screen's history order instead of taking a new one.
        /// </summary>
        public async Task<Screen> RenderScreenFromCurrentAsync(bool shouldLogBlockCount, CancellationToken cancellationToken)
        {
            var screen = await RenderScreenFromStartingBlockAsync(Position.Current.Block, null, shouldLogBlockCount, cancellationToken);
            if (screen != null) screen.HistoryOrder = NavigationHistory.CurrentScreenHistoryOrder;

            return screen;
        }

        /// <summary>
        /// Moves the position back first, then renders from the block it lands on; the result is
        /// stamped with NextHistoryOrder, the same as a forward move.
        /// </summary>
        public async Task<Screen> RenderScreenByMovingBackAsync(CancellationToken cancellationToken)
        {
            var block = await Position.MoveToPreviousAsync(cancellationToken);
            var screen = await RenderScreenFromStartingBlockAsync(block, null, true, cancellationToken);
            if (screen != null) screen.HistoryOrder = NavigationHistory.NextHistoryOrder;

            return screen;
        }

        /// <summary>
        /// The block before the move becomes previous, so that a null next block lets the walk
        /// climb to that block's parent and continue. The resume flag is captured before rendering,
        /// and while resuming the screen keeps the current history order instead of the next one.
        /// </summary>
        public async Task<Screen> RenderScreenByMovingForwardAsync(CancellationToken cancellationToken)
        {
            IBlock previousBlock = Position.Current.Block;
            IBlock newBlock = Position.MoveToNext();
            var useCurrentHistoryOrder = InterviewResumeState.IsResuming;
            var screen = await RenderScreenFromStartingBlockAsync(newBlock, previousBlock, true, cancellationToken);
            if (screen != null)
            {
                screen.HistoryOrder = useCurrentHistoryOrder ? NavigationHistory.CurrentScreenHistoryOrder : NavigationHistory.NextHistoryOrder;
            }

            return screen;
        }

        /// <summary>
        /// Looks up the end page block for this end reason in the current language, starting from
        /// the current block. Returns null when there is none, and block counts are not logged for
        /// end pages.
        /// </summary>
        public async Task<Screen> RenderEndpageAsync(int endReason, CancellationToken cancellationToken)
        {
            var variableValuesHelper = ExecutionContext.GetExtension<IVariableValuesHelper>();
            string currentLanguage = variableValuesHelper.CurrentLanguage;
            var block = _blockFinder.FindEndpageBlock(CurrentBlock, endReason, currentLanguage);

            return block == null ? null : await RenderScreenFromStartingBlockAsync(block, null, false, cancellationToken);
        }

        /// <summary>
        /// Evaluated once: true when the init block found for the current block's element has a
        /// first child. A missing init block, or one with no children, gives false.
        /// </summary>
        public bool HasInitSection => _hasInitSection ?? (_hasInitSection = (_blockFinder.FindInitBlock(CurrentBlock?.Element)?.FirstChild != null)).Value;

        /// <summary>
        /// Besides the base detach, drops the cached position and answer history so they are
        /// fetched again from the next owner.
        /// </summary>
        public override void Detach(IExecutionContext owner)
        {
            base.Detach(owner);
            _position = null;
            _answerHistory = null;
        }

        /// <summary>
        /// Shared walk behind every render call. previous is the last block handled and is used to
        /// climb to its parent when the next block is null. When it is null, a null block ends the
        /// walk with a null screen.
        /// </summary>
        private async Task<Screen> RenderScreenFromStartingBlockAsync(IDocumentElement<IBlock> block, IDocumentElement<IBlock> previous, bool shouldLogBlockCount, CancellationToken cancellationToken)
        {
            // If block is init block, then render first question instead.
            if (InterviewResumeState.IsResumed)
            {
                // On the first render after a resume with an init section present, the given block
                // is replaced: the position moves two screens back and the walk starts from a
                // CallInitBlock wrapping that block.
                if (HasInitSection)
                {
                    block = await ExecutionContext.GetExtension<IPosition>().MoveToPreviousScreenAsync(-2, cancellationToken);
                    block = new CallInitBlock(block.Element);
                }
                // Cleared here so this replacement happens only once per resume.
                InterviewResumeState.IsResumed = false;
            }

            // Each render gets a fresh screen builder registered on the context, and the
            // expression counter starts from zero so the expression metric covers only this
            // screen.
            var screenBuilder = InitializeScreenBuilder();
            var expressionEvaluateCounter = ExecutionContext.GetExtension<IExpressionEvaluateCounter>();
            //Reset the counter
            expressionEvaluateCounter.ResetCount();

            // Orientation starts at the survey default each time. Blocks may change
            // RequiredOrientation during the walk, and the final value is applied when the screen
            // is built.
            ExecutionContext.RequiredOrientation = ExecutionContext.Survey.DefaultOrientation;

            // As await using declarations, all three loggers are disposed on any exit from the
            // method, including threshold and cancellation exceptions. The expression logger reads
            // its amount and elapsed time from the evaluate counter through the two delegates,
            // while the other two are counted and timed in this loop.
            await using var blockExecutionCountLogger = new InterviewMetricLogger(shouldLogBlockCount ? async (interviewContext, amount, elapsed) => await _interviewingMetrics.RecordBlockExecutionCountAsync(interviewContext, amount, elapsed, cancellationToken) : DoNothing, ExecutionContext, true, false, null, null);
            await using var expressionExecutionCountLogger = new InterviewMetricLogger(async (interviewContext, amount, elapsed) => await _interviewingMetrics.RecordExpressionInstructionCountAsync(interviewContext, amount, elapsed, cancellationToken), ExecutionContext, false, false, () => expressionEvaluateCounter.Count, () => expressionEvaluateCounter.ElapsedMilliseconds);
            await using var expensiveBlockExecutionCountLogger = new InterviewMetricLogger(async (interviewContext, amount, elapsed) => await _interviewingMetrics.RecordExpensiveBlockExecutionCountAsync(interviewContext, amount, elapsed, cancellationToken), ExecutionContext, false, false, null, null);

            try
            {
                while (true)
                {
                    // Every pass counts toward the limit, including passes that only climb to a
                    // parent. The check runs before the increment, so the pass that finds Amount
                    // equal to the kill limit throws.
                    if (blockExecutionCountLogger.Amount >= _interviewingMetrics.Limits.BlockExecutionCountKill)
                    {
                        throw new ExceededMetricThresholdException(FormattableString.Invariant($"Counter {blockExecutionCountLogger.Amount} reached"), nameof(InterviewingMetricCounters.BlockExecutionCount), blockExecutionCountLogger.Amount, blockExecutionCountLogger.Elapsed);
                    }
                    //Kill the stuck interview!
                    blockExecutionCountLogger.Amount++;

                    // A null block means the previous block's sequence is exhausted, so the
                    // parent's renderer is asked for the block after that child. With no previous
                    // block or no parent, nothing remains and no screen is produced.
                    if (block == null)
                    {
                        if (previous?.Element == null || previous.Parent?.Element == null)
                        {
                            return null;
                        }

                        var rendererForParentBlock = _blockRendererRegistry.GetRendererForBlockType(previous.Parent.Element.BlockType);
                        // The parent becomes CurrentBlock before NextBlockAsync so the parent's
                        // renderer works against it through the context.
                        CurrentBlock = previous.Parent.Element;

                        block = await rendererForParentBlock.NextBlockAsync(CurrentBlock, ExecutionContext, fromChild: true, cancellationToken: cancellationToken);
                        previous = previous.Parent;
                    }
                    else
                    {
                        CurrentBlock = block.Element;
                        InterviewingDebugLogging.AddLogMessage($"Handling block `{CurrentBlock.Name}` | Line number: {CurrentBlock.LineNumber}");

                        // Expensive blocks also count against their own kill limit, checked before
                        // the increment in the same way, and get a separate timer around the
                        // render.
                        if (CurrentBlock.IsExpensive)
                        {
                            if (expensiveBlockExecutionCountLogger.Amount >= _interviewingMetrics.Limits.ExpensiveBlockExecutionCountKill)
                            {
                                throw new ExceededMetricThresholdException(FormattableString.Invariant($"Expensive block counter {expensiveBlockExecutionCountLogger.Amount} reached"), nameof(InterviewingMetricCounters.ExpensiveBlockExecutionCount), expensiveBlockExecutionCountLogger.Amount, expensiveBlockExecutionCountLogger.Elapsed);
                            }
                            expensiveBlockExecutionCountLogger.Amount++;
                            expensiveBlockExecutionCountLogger.StartTimer();
                        }

                        blockExecutionCountLogger.StartTimer();

                        var blockRenderer = _blockRendererRegistry.GetRendererForBlockType(CurrentBlock.BlockType);
                        // True means this block produces the screen; false means the walk goes on
                        // to the next block.
                        var shouldRenderBlock = await blockRenderer.RenderAsync(CurrentBlock, ExecutionContext, cancellationToken);

                        blockExecutionCountLogger.StopTimer();

                        if (CurrentBlock.IsExpensive) expensiveBlockExecutionCountLogger.StopTimer();

                        if (shouldRenderBlock)
                        {
                            // The description only labels the performance measurement around
                            // Build.
                            var screenDescription = block is IQuestionBlock question
                                ? FormattableString.Invariant($"question: {question.QuestionNumber}")
                                : FormattableString.Invariant($"type: {block.Element.BlockType}");

                            await _performanceMeter.StartAsync(FormattableString.Invariant($"Build screen for {screenDescription}"), cancellationToken);

                            var screen = screenBuilder.Build();

                            await _performanceMeter.HaltAsync(cancellationToken);

                            // The last segment's id becomes the context's LastRuntimeId; this
                            // needs at least one segment builder, because Last() throws on an
                            // empty sequence.
                            var lastSegmentBuilder = screenBuilder.AllSegmentBuilders.Last();
                            ExecutionContext.LastRuntimeId = lastSegmentBuilder.SegmentId;
                            await _orientationProvider.SetRequiredOrientationAsync(ExecutionContext.RequiredOrientation, false, cancellationToken);
                            InterviewingDebugLogging.AddLogMessage("Finished building the screen");

                            return screen;
                        }

                        // Not rendered: this block becomes previous, so that a null next block
                        // climbs to its parent.
                        previous = block;
                        block = await blockRenderer.NextBlockAsync(block.Element, ExecutionContext, fromChild: false, cancellationToken: cancellationToken);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is logged before being rethrown unchanged; other exceptions
                // pass through without logging.
                InterviewingDebugLogging.AddLogMessage("Cancellation is requested");
                throw;
            }
        }

        /// <summary>
        /// Replaces any screen builder left on the context with a new one. The screen id comes from
        /// the current answer history entry when there is one, so a screen that was already
        /// answered keeps its id; otherwise a new GUID is used. It also resets the randomizer's
        /// matrix index to -1 and clears the evaluator's visible questions, so neither carries over
        /// from the previous screen.
        /// </summary>
        private IScreenBuilder InitializeScreenBuilder()
        {
            var oldScreenBuilder = ExecutionContext.GetExtension<IScreenBuilder>();
            if (oldScreenBuilder != null) ExecutionContext.RemoveExtension<IScreenBuilder>(oldScreenBuilder);

            var screenId = AnswerHistory.Current != null ? AnswerHistory.Current.ScreenId : Guid.NewGuid().ToString();

            var newScreenBuilder = _screenBuilderFactory.CreateScreenBuilder(screenId);
            ExecutionContext.RegisterExtension<IScreenBuilder>(newScreenBuilder);

            var randomizer = ExecutionContext.GetExtension<IRandomizer>();
            randomizer.SetCurrentMatrixIndex(-1);

            var evalContext = ExecutionContext.GetExtension<IEvaluatorContext>();
            evalContext.ClearVisibleQuestions();

            return newScreenBuilder;
        }

        /// <summary>
        /// Renders the default template found for the block at the current position, or returns
        /// (null, null) when there is none. The registry's renderer for that block type must
        /// implement ITemplateBlockRenderer, or the cast throws InvalidCastException.
        /// </summary>
        public (string path, string filename) GetDefaultTemplate()
        {
            var templateBlock = _blockFinder.FindDefaultTemplateBlock(Position.Current.Block);
            if (templateBlock == null)
            {
                return (null, null);
            }

            var blockRenderer = (ITemplateBlockRenderer)_blockRendererRegistry.GetRendererForBlockType(templateBlock.BlockType);
            return blockRenderer.RenderTemplate(templateBlock, ExecutionContext);
        }


        /// <summary>
        /// Each property fetches its extension from the execution context on first use and keeps it
        /// in the matching field.
        /// </summary>
        private IPosition Position => _position ?? (_position = ExecutionContext.GetExtension<IPosition>());
        private IAnswerHistory AnswerHistory => _answerHistory ?? (_answerHistory = ExecutionContext.GetExtension<IAnswerHistory>());
        private INavigationHistory NavigationHistory => _navigationHistory ?? (_navigationHistory = ExecutionContext.GetExtension<INavigationHistory>());
        private IInterviewResumeState InterviewResumeState => _interviewResumeState ?? (_interviewResumeState = ExecutionContext.GetExtension<IInterviewResumeState>());
        private IInterviewingDebugLogging InterviewingDebugLogging => _interviewingDebugLogging ?? (_interviewingDebugLogging = ExecutionContext.GetExtension<IInterviewingDebugLogging>());
    }
}
