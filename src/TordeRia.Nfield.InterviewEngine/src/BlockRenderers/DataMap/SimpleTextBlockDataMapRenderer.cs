/*
 * Adds a simple text block's text to the data map unless the block sits directly inside a category
 * list. Top-level text, and text under any other parent, is added.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.SimpleText)]
    internal sealed class SimpleTextBlockDataMapRenderer : BlockRendererBase<ISimpleTextBlock>
    {
        protected override Task<bool> RenderAsync(ISimpleTextBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // Despite its name, this is true for every parent except a category list, so it is
            // what filters out list entries.
            bool IsListTextBlockAsHeader(ISimpleTextBlock b) => b.Parent != null && !b.Parent.Element.BlockType.Equals(BlockType.CategoryList);


            if (block.Parent == null || IsListTextBlockAsHeader(block))
            {
                var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
                dataMapBuilder.AddText(block.Text);
            }
            return Task.FromResult(false);
        }
    }
}
