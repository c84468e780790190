using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Initialize a DefaultRenderingDirectiveBlock block and executes it.
    /// </summary>
    /// <seealso cref="TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation.CompoundBlockRendererBase{TordeRia.Nfield.InterviewEngine.QuickCode.IDefaultRenderingDirectiveBlock}" />
    [BlockRendererDefinition(BlockType.DefaultRenderingDirective)]
    internal sealed class DefaultRenderingDirectiveBlockRenderer : CompoundBlockRendererBase<IDefaultRenderingDirectiveBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultRenderingDirectiveBlockRenderer"/> class.
        /// </summary>
        /// <param name="blockRendererRegistry">The block renderer registry.</param>
        /// <param name="argumentHelper">The argument helper.</param>
        public DefaultRenderingDirectiveBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper) : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, nameof(argumentHelper));
            _argumentHelper = argumentHelper;
        }

        /// <summary>
        /// Executes the specified default rendering directive block.
        /// </summary>
        /// <param name="block">The default rendering directive block to execute.</param>
        /// <param name="context">The execution context of the directive block.</param>
        /// <param name="cancellationToken">The cancellation token for async tasks.</param>
        /// <returns>
        /// A task whose result is always <c>false</c>.
        /// </returns>
        protected override Task<bool> RenderAsync(IDefaultRenderingDirectiveBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            // While the init block runs the directive is skipped and nothing is registered.
            if (context.GetExtension<IInterviewInitState>().IsInInitBlock)
            {
                return Task.FromResult(false);
            }

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            // The directive text is evaluated now, so later changes to its source do not alter
            // what is registered.
            string stringValue = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Directive);

            // register globally
            var renderingDirectivesRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
            // The registration is stored in the context registry and applies to every question of
            // the given type, not only to this block.
            renderingDirectivesRegistry.RegisterDirective(block.QuestionType, stringValue);

            // Always completes with false.
            return Task.FromResult(false);
        }
    }
}
