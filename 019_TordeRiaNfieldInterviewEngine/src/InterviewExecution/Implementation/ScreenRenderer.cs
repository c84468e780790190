namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;
    using System.Globalization;
    using BlockRenderers;
    using Builders;
    using Counters;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using TordeRia.Nfield.StructuredDocuments;

    /// <summary>
    /// ScreenRenderer
    /// </summary>
    [Binding(typeof(System.ServiceModel.IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal sealed class ScreenRenderer : IScreenRenderer, System.ServiceModel.IExtension<ExecutionContext>
    {
        /// <summary>
        /// Registry of block renderers
        /// </summary>
        private readonly IBlockRendererRegistry _blockRendererRegistry;

        private IPosition _position;

        private IAnswerHistory _answerHistory;

        private readonly IPerformanceMeter _performanceMeter;

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>
        /// The context.
        /// </value>
        internal Interfaces.IExecutionContext _executionContext;

        /// <summary>
        /// The screen builder factory
        /// </summary>
        private readonly IScreenBuilderFactory _screenBuilderFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenRenderer" /> class.
        /// </summary>
        /// <param name="blockRendererRegistry">The block renderer registry.</param>
        /// <param name="screenBuilderFactory">The screen builder factory.</param>
        /// <param name="performanceMeter">The performance meter.</param>
        public ScreenRenderer(IBlockRendererRegistry blockRendererRegistry, IScreenBuilderFactory screenBuilderFactory, IPerformanceMeter performanceMeter)
        {
            Ensure.ArgumentNotNull(blockRendererRegistry, "blockRendererRegistry");
            Ensure.ArgumentNotNull(screenBuilderFactory, "screenBuilderFactory");
            Ensure.ArgumentNotNull(performanceMeter, "performanceMeter");

            _blockRendererRegistry = blockRendererRegistry;
            _screenBuilderFactory = screenBuilderFactory;
            _performanceMeter = performanceMeter;
        }

        /// <summary>
        /// Renders the screen.
        /// </summary>
        /// <returns>Rendered screen</returns>
        public Screen RenderScreenFromCurrent()
        {
            // Starts with no previous block, so a null current block returns null immediately
            // instead of climbing to a parent.
            return this.RenderScreenFromStartingBlock(this.Position.Current.Block, null);
        }

        /// <summary>
        /// Renders the screen by moving back.
        /// </summary>
        /// <returns>
        /// Rendered screen
        /// </returns>
        public Screen RenderScreenByMovingBack()
        {
            // MoveToPrevious moves the position before rendering. A null result gives a null
            // screen.
            return this.RenderScreenFromStartingBlock(this.Position.MoveToPrevious(), null);
        }

        /// <summary>
        /// Renders the screen by moving forward.
        /// </summary>
        /// <returns>
        /// Rendered screen
        /// </returns>
        public Screen RenderScreenByMovingForward()
        {
            // The current block is captured before MoveToNext. If there is no next block, the walk
            // can then climb from its parent.
            var current = this.Position.Current.Block;
            var next = this.Position.MoveToNext();
            return this.RenderScreenFromStartingBlock(next, current);
        }

        /// <summary>
        /// Block the current is located at
        /// </summary>
        public IBlock CurrentBlock { get; private set; }

        /// <summary>
        /// Attaches the specified owner.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public void Attach(ExecutionContext owner)
        {
            _executionContext = owner;
        }

        /// <summary>
        /// Detaches the specified owner.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public void Detach(ExecutionContext owner)
        {
            // Cached lookups are cleared too, so a renderer attached to another context resolves
            // them again.
            _executionContext = null;
            _position = null;
            _answerHistory = null;
        }

        /// <summary>
        /// Starts rendering from block.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="previous">The previous.</param>
        /// <returns>Rendered screen</returns>
        private Screen RenderScreenFromStartingBlock(IDocumentElement<IBlock> block, IDocumentElement<IBlock> previous)
        {
            // initialize/create screen builder
            var sb = this.InitializeScreenBuilder();

            // loop through blocks until backchange or screen is rendered
            while (true)
            {
                // A null block means the children of a container are exhausted. The walk climbs to
                // the parent and asks its renderer for the block after it, stopping once no parent
                // element remains.
                if (block == null)
                {
                    // if no current block and no previous then nothing to build then return null
                    if (previous == null || previous.Element == null || previous.Parent == null || previous.Parent.Element == null)
                    {
                        break;
                    }
                  
                    // there was a previous so take its parent and move to next block from parent
                    var parentRenderer = _blockRendererRegistry.GetRendererForBlockType(previous.Parent.Element.BlockType);
                    // While climbing, CurrentBlock points at the parent whose successor is being
                    // looked up.
                    CurrentBlock = previous.Parent.Element;
                    block = parentRenderer.NextBlock(CurrentBlock, _executionContext, true);
                    // previous moves up one level, so successive null results keep climbing toward
                    // the root.
                    previous = previous.Parent;
                    continue;
                }

                // CurrentBlock always holds the last block examined, even when the walk ends with
                // no screen.
                CurrentBlock = block.Element;

                // get block renderer from block
                var renderer = _blockRendererRegistry.GetRendererForBlockType(block.Element.BlockType);

                // render the block
                bool rendered = renderer.Render(block.Element, _executionContext);

                // if screen rendered the screen build sequence complete and screen return.
                if (rendered)
                {
                    // Render returning true means this block completed a screen. Only then is the
                    // builder's content built and returned.
                    var qb = block as IQuestionBlock;
                    // The label for the meter uses invariant culture: the question number for
                    // question blocks, otherwise the block type.
                    string pm = qb != null ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "question: {0}", qb.QuestionNumber) : string.Format(System.Globalization.CultureInfo.InvariantCulture, "type: {0}", block.Element.BlockType);

                    _performanceMeter.Start(string.Format(CultureInfo.InvariantCulture, "Build screen for {0}", pm));

                    var screen = sb.Build();

                    _performanceMeter.Start(string.Format(CultureInfo.InvariantCulture, "Render screen for {0}", pm));

                    return screen;
                }

                // screen not rendered, get next block and continue in the loop
                previous = block;
                // false asks for the next sibling, while true (in the climb above) asks for the
                // block after a finished container.
                block = renderer.NextBlock(block.Element, _executionContext, false);
            }

            // Reached only when the walk climbs past the root without any block rendering a
            // screen.
            return null;
        }

        /// <summary>
        /// Replaces any existing screen builder so only one is registered. It is registered before
        /// blocks render, so renderers can find it through the context.
        /// </summary>
        private IScreenBuilder InitializeScreenBuilder()
        {
            var existing = _executionContext.GetExtension<IScreenBuilder>();
            if (existing != null)
            {
                _executionContext.RemoveExtension(existing);
            }

            // Reuses the screen id of the current answer-history entry when there is one;
            // otherwise the screen gets a new GUID.
            string screenId = this.AnswerHistory.Current != null ? this.AnswerHistory.Current.ScreenId : Guid.NewGuid().ToString();

            var sb = _screenBuilderFactory.CreateScreenBuilder(screenId);
            _executionContext.RegisterExtension(sb);
            return sb;
        }

        private IPosition Position
        {
            // Lazily resolved and cached until Detach clears it.
            get { return _position ?? (_position = _executionContext.GetExtension<IPosition>()); }
        }

        private IAnswerHistory AnswerHistory
        {
            get { return _answerHistory ?? (_answerHistory = _executionContext.GetExtension<IAnswerHistory>()); }
        }
    }
}
