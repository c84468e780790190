/*
 * Applies a template block by changing the template and the optional theme stored on the execution
 * context. RenderTemplate evaluates the block's template name argument and splits it into a
 * template and a theme. RenderAsync records the old pair in the change history for undo and then
 * assigns the new values. Nothing happens while the interview is in its init block.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Template)]
    internal sealed class TemplateBlockRenderer : CompoundBlockRendererBase<ITemplateBlock>, ITemplateBlockRenderer
    {
        private readonly IArgumentHelper _argumentHelper;
        private readonly IChangeFactory _changeFactory;

        /// <summary>Initialize new instance.</summary>
        public TemplateBlockRenderer(IBlockRendererRegistry blockRendererRegistry,
                                     IArgumentHelper argumentHelper,
                                     IChangeFactory changeFactory)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _argumentHelper = argumentHelper;
            _changeFactory = changeFactory;
        }

        public (string name, string theme) RenderTemplate(ITemplateBlock block, IExecutionContext context)
        {
            // Template task
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var argument = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.TemplateName);
            // Example: "Modern; Dark" gives ("Modern", "Dark") and "Modern" gives ("Modern",
            // null). Parts after the second are ignored, and "Modern;" gives an empty theme, not
            // null.
            var parts = argument.Split(';');
            string newTemplateName = parts[0].Trim();
            string newThemeName = null;
            if (parts.Length > 1)
            {
                newThemeName = parts[1].Trim();
            }
            return (newTemplateName, newThemeName);
        }

        protected override Task<bool> RenderAsync(ITemplateBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            if (context.GetExtension<IInterviewInitState>().IsInInitBlock)
            {
                return Task.FromResult(false);
            }

            var position = context.GetExtension<IPosition>();

            // Add change to be able to undo the template task
            position.Current.ChangeHistory.Add(_changeFactory.CreateTemplateChange(context.TemplateName, context.ThemeName));

            // The change is added before the context is modified, so it holds the previous
            // template and theme names.
            var (newTemplateName, newThemeName) = RenderTemplate(block, context);
            context.TemplateName = newTemplateName;
            // A null theme leaves the current theme in place, while an empty one still replaces
            // it.
            if (newThemeName != null)
            {
                context.ThemeName = newThemeName;
            }

            return Task.FromResult(false);
        }
    }
}
