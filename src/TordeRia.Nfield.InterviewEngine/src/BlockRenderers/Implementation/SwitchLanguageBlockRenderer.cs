/*
 * Switches the interview language when a switch language block runs. The block's language text
 * becomes the current language in the variable values helper. Only after that are styles reloaded
 * for the block, so the reload runs with the new language already set. Nothing is drawn, and the
 * result is false.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.SwitchLanguage)]
    internal sealed class SwitchLanguageBlockRenderer : BlockRendererBase<ISwitchLanguageBlock>
    {
        /// <summary>Initialize new instance.</summary>
        public SwitchLanguageBlockRenderer()
        {
        }

        protected override Task<bool> RenderAsync(ISwitchLanguageBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var variableValues = context.GetExtension<IVariableValuesHelper>();
            variableValues.SetCurrentLanguage(block.Language.Text);

            var stylesLoader = context.GetExtension<IStylesLoader>();
            stylesLoader.ReloadStyles(block);

            return Task.FromResult(false);
        }
    }
}
