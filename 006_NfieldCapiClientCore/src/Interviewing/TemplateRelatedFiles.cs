namespace Nfield.Capi.Client.Core.Interviewing
{
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.Capi.Interviewing.Helpers;

    /// <summary>
    /// The template related files.
    /// </summary>
    [Binding(typeof(ITemplateRelatedFiles))]
    internal class TemplateRelatedFiles : ITemplateRelatedFiles
    {
        private readonly ITemplateUrlResolver _templateUrlResolver;
        private readonly IRulesProvider _rulesProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateRelatedFiles" /> class.
        /// </summary>
        /// <param name="templateUrlResolver">The template URL resolver.</param>
        /// <param name="rulesProvider">The rules provider.</param>
        public TemplateRelatedFiles(ITemplateUrlResolver templateUrlResolver, IRulesProvider rulesProvider)
        {
            TordeRia.Ensure.ArgumentNotNull(templateUrlResolver, "templateUrlResolver");
            TordeRia.Ensure.ArgumentNotNull(rulesProvider, "rulesProvider");

            this._templateUrlResolver = templateUrlResolver;
            this._rulesProvider = rulesProvider;
        }

        /// <summary>
        /// Finds the content of the specified file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// URL to resource if found or <code>null</code> otherwise
        /// </returns>
        public string Content(string fileName)
        {
            var domainId = InterviewContextData.Instance.DomainId;
            var templateId = InterviewContextData.Instance.UserTemplate;
            var themeName = InterviewContextData.Instance.UserTheme;

            // When nothing is found, this returns null. The default template is not consulted
            // here.
            return
                this._templateUrlResolver.LocateMostSpecificFileInThemeOrTemplate(
                    domainId, templateId, themeName, fileName, this._rulesProvider.GetRuleValues(domainId, templateId));
        }

        /// <summary>
        /// Finds the script file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// URL to resource if found or <code>null</code> otherwise
        /// </returns>
        public string Script(string fileName)
        {
            var domainId = InterviewContextData.Instance.DomainId;
            var templateId = InterviewContextData.Instance.UserTemplate;
            var themeName = InterviewContextData.Instance.UserTheme;

            // This is identical to Content: the file name is passed unchanged, so callers must
            // include the extension themselves. Like Content, it looks only in the theme or
            // template.
            return
                this._templateUrlResolver.LocateMostSpecificFileInThemeOrTemplate(
                    domainId, templateId, themeName, fileName, this._rulesProvider.GetRuleValues(domainId, templateId));
        }
    }
}
