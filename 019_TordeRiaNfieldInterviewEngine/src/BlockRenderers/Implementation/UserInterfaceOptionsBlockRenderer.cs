/*
 * Turns the block's options text into key/value pairs and stores them as the Options of the
 * current rendering directives container in the screen builder's current segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.UserInterfaceOptions)]
    internal sealed class UserInterfaceOptionsBlockRenderer : CompoundBlockRendererBase<IUserInterfaceOptionsBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public UserInterfaceOptionsBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper) : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");

            _argumentHelper = argumentHelper;
        }

        protected override bool Render(IUserInterfaceOptionsBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var options = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Options);

            Dictionary<string, string> parsedOptions;

            // Text such as "a=1;b=2" becomes {a: "1", b: "2"}. Empty entries from doubled or
            // trailing ';' are dropped, and keys and values are not trimmed.
            try
            {
                var optionParts = options.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                parsedOptions = optionParts.ToDictionary(item => item.Split('=')[0], item => item.Split('=')[1]);
            }
            catch (Exception)
            {
                // Any failure, such as an entry without '=', a repeated key or null text, leaves
                // the rendering directives untouched.
                return false;
            }

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var renderingDirectives = screenBuilder.CurrentSegmentBuilder.CurrentRenderingDirectivesContainer;
            // The parsed dictionary replaces any earlier Options rather than merging with them.
            renderingDirectives.Options = parsedOptions;
            
            return false;
        }
    }
}
