using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Renders a Count block
    /// </summary>
    [DataMapRendererDefinition(BlockType.Count)]
    internal sealed class CountBlockDataMapRenderer : CountBlockRenderer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CountBlockDataMapRenderer" /> class.
        /// </summary>
        /// <param name="argumentHelper">The argument helper.</param>
        public CountBlockDataMapRenderer(IArgumentHelper argumentHelper)
             : base(argumentHelper)
        {
        }

        /// <summary>
        /// Renders the specified count block.
        /// </summary>
        /// <param name="block">The count block.</param>
        /// <param name="context">The context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// True if rendering should continue, otherwise false.
        /// </returns>
        protected override Task<bool> RenderAsync(ICountBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // If the target is a actual variable - ensure it is InterviewDependent when preparing the DataMap
            if (block.Target.ArgumentType == ArgumentType.Variable)
            {
                // A variable target gets an answer-dependent value and the block goes no further,
                // because there is no question to count.
                this.ArgumentHelper.SetVariableValue(context, block.Target as IVariableReferenceArgument, Variable.InterviewDependentValue);
                return Task.FromResult(false);
            }
            // Question targets are recorded as used before the normal count logic runs.
            context.GetExtension<IDataMapBuilder>().AddUsedQuestion(block.Target.GetQuestionNumber());
            return base.RenderAsync(block, context, cancellationToken);
        }
    }
}
