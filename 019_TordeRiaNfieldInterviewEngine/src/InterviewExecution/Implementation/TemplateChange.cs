/*
 * Restores both the context's template and theme names on undo from the constructor's values, null
 * included, so the theme is reset even when only the template changed.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class TemplateChange : Interfaces.IChange
    {
        private readonly string _templateName;

        private readonly string _themeName;

        internal TemplateChange(string templateName, string themeName)
        {
            _templateName = templateName;
            _themeName = themeName;
        }

        public void Undo(Interfaces.IExecutionContext context)
        {
            context.TemplateName = _templateName;
            context.ThemeName = _themeName;
        }
    }
}
