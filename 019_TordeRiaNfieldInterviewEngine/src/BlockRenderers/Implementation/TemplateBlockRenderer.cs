/*
 * Changes the template, and optionally the theme, used from this point of the interview on. The
 * old names are first recorded in the change history. Then the block's argument is evaluated to
 * text and split at ';' into a template part and a theme part.
 */
using System;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Template)]
    internal sealed class TemplateBlockRenderer : CompoundBlockRendererBase<ITemplateBlock>
    {
        private readonly IArgumentHelper _argumentHelper;
        private readonly IChangeFactory _changeFactory;

        public TemplateBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper, IChangeFactory changeFactory) : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            
            _argumentHelper = argumentHelper;
            _changeFactory = changeFactory;
        }

        protected override bool Render(ITemplateBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var position = context.GetExtension<IPosition>();
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            // Records the template and theme that were in effect before this block, ahead of
            // overwriting them.
            position.Current.ChangeHistory.Add(_changeFactory.CreateTemplateChange(context.TemplateName, context.ThemeName));

            var templateName = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.TemplateName);
            // For "Main; Dark" the parts are "Main" and " Dark", giving TemplateName "Main" and
            // ThemeName "Dark". For "Main" alone the theme keeps its previous value, and any parts
            // after the second are ignored.
            var split = templateName.Split(new[] { ';' });
            context.TemplateName = split[0].Trim();
            if (split.Length > 1)
            {
                context.ThemeName = split[1].Trim();
            }
            return false;
        }
    }
}
