/*
 * Resolves template-related file names for interview views and is marked for binding as the
 * ITemplateRelatedFiles implementation. Content and Script do the same work. Each reads the
 * domain, template and theme from the shared InterviewContextData instance at call time and hands
 * them, with the file name, to the injected resolver. The result therefore follows whatever
 * interview context is current.
 */
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Capi.Interviewing.Helpers;

namespace Nfield.Capi.Client.Core.Interviewing
{
    using TordeRia;

    [Binding(typeof(ITemplateRelatedFiles))]
    internal class TemplateRelatedFiles : ITemplateRelatedFiles
    {
        private readonly ITemplateUrlResolver _templateUrlResolver;

        public TemplateRelatedFiles(ITemplateUrlResolver templateUrlResolver)
        {
            Ensure.ArgumentNotNull(templateUrlResolver, "templateUrlResolver");

            this._templateUrlResolver = templateUrlResolver;
        }

        /// <summary>
        /// Finds the most specific copy of a file across the user's theme and template (the
        /// ".capi" variant first).
        /// </summary>
        public string Content(string fileName)
        {
            string domainId = InterviewContextData.Instance.DomainId;
            string template = InterviewContextData.Instance.UserTemplate;
            string theme = InterviewContextData.Instance.UserTheme;

            return this._templateUrlResolver.LocateFileInThemeOrTemplate(domainId, template, theme, fileName);
        }

        /// <summary>
        /// Script has no script-specific handling and returns exactly what Content would for the
        /// same name.
        /// </summary>
        public string Script(string fileName)
        {
            string domainId = InterviewContextData.Instance.DomainId;
            string template = InterviewContextData.Instance.UserTemplate;
            string theme = InterviewContextData.Instance.UserTheme;

            return this._templateUrlResolver.LocateFileInThemeOrTemplate(domainId, template, theme, fileName);
        }
    }
}
