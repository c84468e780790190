/*
 * Records user interface options in the data map, but only for blocks whose parent is a question
 * or a form item. The option text is evaluated as an argument. A question parent sends it to
 * AddUIOption and a form item parent to AddItemUIOption. Top-level blocks, other parents and
 * blocks without options add nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.UserInterfaceOptions)]
    internal sealed class UserInterfaceOptionsDataMapRenderer : CompoundBlockRendererBase<IUserInterfaceOptionsBlock>
    {
        private IArgumentHelper _argumentHelper;

        public UserInterfaceOptionsDataMapRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper) : base(blockRendererRegistry)
        {
            _argumentHelper = argumentHelper;
        }

        protected override Task<bool> RenderAsync(IUserInterfaceOptionsBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            // A block without a parent has nothing to attach options to, so it returns before any
            // extension is fetched.
            if (block.Parent == null)
            {
                return Task.FromResult(false);
            }

            var type = block.Parent.Element.BlockType;

            // The parent type decides both whether anything is recorded and which builder method
            // receives the evaluated text.
            if (block.Options != null && (type == BlockType.Question || type == BlockType.FormItem))
            {
                var evaluatorContext = context.GetExtension<IEvaluatorContext>();
                string userInterfaceOptions = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Options);

                var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
                if (type == BlockType.Question)
                {
                    dataMapBuilder.AddUIOption(userInterfaceOptions);
                }
                else
                {
                    dataMapBuilder.AddItemUIOption(userInterfaceOptions);
                }
            }
            return Task.FromResult(false);
        }
    }
}
