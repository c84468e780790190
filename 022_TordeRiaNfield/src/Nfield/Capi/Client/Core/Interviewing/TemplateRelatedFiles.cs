using TordeRia.DependencyInjection;
using TordeRia.Nfield.Capi.Interviewing.Helpers;

namespace Nfield.Capi.Client.Core.Interviewing
{
    using TordeRia;
    using Nfield.Capi.Client.Core.TemplateHelpers;

    /// <summary>
    /// Resolves files for whichever survey the current interview context names, so results depend
    /// on InterviewContextData.Instance at call time, not at construction.
    /// </summary>
    [Binding(typeof(ITemplateRelatedFiles))]
    internal class TemplateRelatedFiles : ITemplateRelatedFiles
    {
        private readonly ITemplateUrlResolver _templateUrlResolver;
        private readonly IRulesProvider _rulesProvider;

        public TemplateRelatedFiles(ITemplateUrlResolver templateUrlResolver, IRulesProvider rulesProvider)
        {
            Ensure.ArgumentNotNull(templateUrlResolver, "templateUrlResolver");
            Ensure.ArgumentNotNull(rulesProvider, "rulesProvider");

            this._templateUrlResolver = templateUrlResolver;
            this._rulesProvider = rulesProvider;
        }

        /// <summary>
        /// Finds the most specific copy of a file across the user's theme and template, using that
        /// template's rule values for the domain.
        /// </summary>
        public string Content(string fileName)
        {
            string domainId = InterviewContextData.Instance.DomainId;
            string template = InterviewContextData.Instance.UserTemplate;
            string theme = InterviewContextData.Instance.UserTheme;

            return this._templateUrlResolver.LocateMostSpecificFileInThemeOrTemplate(domainId, template, theme, fileName, this._rulesProvider.GetRuleValues(domainId, template));
        }

        /// <summary>
        /// Resolves exactly as Content does; only the name lets page templates tell scripts apart
        /// from other content.
        /// </summary>
        public string Script(string fileName)
        {
            string domainId = InterviewContextData.Instance.DomainId;
            string template = InterviewContextData.Instance.UserTemplate;
            string theme = InterviewContextData.Instance.UserTheme;

            return this._templateUrlResolver.LocateMostSpecificFileInThemeOrTemplate(domainId, template, theme, fileName, this._rulesProvider.GetRuleValues(domainId, template));
        }
    }
}
