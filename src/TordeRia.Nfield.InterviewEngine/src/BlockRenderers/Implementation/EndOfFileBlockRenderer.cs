/*
 * Renderer for the end-of-file block. Its only effect is to tell the execution context's
 * IInterviewResumer to stop resuming, and it produces no output.
 */
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.EndOfFile)]
    internal class EndOfFileBlockRenderer : BlockRendererBase<IEndOfFileBlock>
    {
        protected override Task<bool> RenderAsync(IEndOfFileBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");

            // GetExtension is expected to return a resumer here, because its result is used
            // without a null check.
            var resumer = context.GetExtension<IInterviewResumer>();
            resumer.StopResuming();
            
            //the EndOfFileBlock does nothing in rendering
            return Task.FromResult(false);
        }
    }
}
