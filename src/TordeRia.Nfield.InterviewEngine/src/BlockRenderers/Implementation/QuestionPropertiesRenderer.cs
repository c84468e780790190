/*
 * Copies every key/value pair of a properties block into the current segment as custom properties
 * with upper-cased keys, and does nothing when no segment is open.
 */
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Properties)]
    internal sealed class QuestionPropertiesRenderer : BlockRendererBase<IPropertiesBlock>
    {
        protected override Task<bool> RenderAsync(IPropertiesBlock block, IExecutionContext context, System.Threading.CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();
            // With no screen builder or no open segment, nothing is written; false is returned
            // either way.
            if (screenBuilder?.CurrentSegmentBuilder == null)
            {
                return Task.FromResult(false);
            }

            foreach (var blockKey in block.GetKeys())
            {
                // Keys are upper-cased with the invariant culture, so "color" and "Color" both
                // become "COLOR".
                screenBuilder.CurrentSegmentBuilder.AddCustomProperty(blockKey.ToUpperInvariant(), block.GetValueByKey(blockKey));
            }
            return Task.FromResult(false);
        }
    }
}
