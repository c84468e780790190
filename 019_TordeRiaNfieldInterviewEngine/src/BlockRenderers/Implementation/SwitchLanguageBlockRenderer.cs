/*
 * Switches the interview's current language to the one named by the block and then reloads styles
 * for that block; it adds nothing to the screen and always returns false.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.SwitchLanguage)]
    internal sealed class SwitchLanguageBlockRenderer : BlockRendererBase<ISwitchLanguageBlock>
    {
        protected override bool Render(ISwitchLanguageBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            variableValuesHelper.SetCurrentLanguage(block.Language.Text);

            var stylesLoader = context.GetExtension<IStylesLoader>();
            // Styles are reloaded only after the new language has been stored.
            stylesLoader.ReloadStyles(block);

            return false;
        }
    }
}
