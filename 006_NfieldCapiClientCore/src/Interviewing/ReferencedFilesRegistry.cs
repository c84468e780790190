/*
 * Collects script and stylesheet names registered during an interview and turns them into HTML
 * reference tags. Registering a name only records it, in order; the render methods read the
 * current domain, template and theme from the interview context and ask the rules provider for
 * device rules. They then resolve each name to URLs through the template URL resolver. A script
 * resolves to one URL, falling back to the default template, and a fixed set of plugin scripts is
 * appended after them. A stylesheet resolves to every matching file. Both kinds are emitted by
 * RenderReferences as one tag per line.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using TordeRia.Logging;
    using TordeRia.Nfield.Interviewing.Extensions;

    /// <summary>
    /// The references registry
    /// </summary>
    internal class ReferencedFilesRegistry : IReferencedFilesRegistry, IReferencedFileLinksRenderer
    {
        private const string JavascriptLinkFormat = "<script type=\"text/javascript\" src=\"{0}\"></script>";
        private const string StylesheetLinkFormat = "<link rel=\"StyleSheet\" type=\"text/css\" href=\"{0}\" />";

        private readonly IActionsLog _log;
        private readonly ITemplateUrlResolver _templateUrlResolver;
        private readonly IRulesProvider _rulesProvider;

        /// <summary>
        /// Registered names without extensions, in first-registration order; the Add methods keep
        /// them unique by case-sensitive comparison, so "Main" and "main" are both kept.
        /// </summary>
        internal readonly IList<string> ReferencedScriptFiles = new List<string>();
        internal readonly IList<string> ReferencedStylesheets = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferencedFilesRegistry" /> class.
        /// </summary>
        /// <param name="templateUrlResolver">The template url resolver.</param>
        /// <param name="rulesProvider">The rules provider.</param>
        /// <param name="log">The log.</param>
        public ReferencedFilesRegistry(ITemplateUrlResolver templateUrlResolver, IRulesProvider rulesProvider, IActionsLog log)
        {
            TordeRia.Ensure.ArgumentNotNull(templateUrlResolver, "templateUrlResolver");
            TordeRia.Ensure.ArgumentNotNull(rulesProvider, "rulesProvider");
            TordeRia.Ensure.ArgumentNotNull(log, "log");
            this._templateUrlResolver = templateUrlResolver;
            this._rulesProvider = rulesProvider;
            // The log becomes a logger named after the runtime type of this instance.
            this._log = log.GetLogger(this.GetType().Name);
        }

        /// <summary>
        /// Adds a script reference.
        /// </summary>
        /// <param name="scriptFileName">Name of the script file.</param>
        public void AddScriptReference(string scriptFileName)
        {
            // A repeated name is ignored, so a script registered by several pages still renders
            // one tag, at the position of its first registration.
            if (!this.ReferencedScriptFiles.Contains(scriptFileName))
            {
                this.ReferencedScriptFiles.Add(scriptFileName);
            }
        }

        /// <summary>
        /// Adds a style sheet reference.
        /// </summary>
        /// <param name="styleSheetName">Name of the style sheet.</param>
        public void AddStyleSheetReference(string styleSheetName)
        {
            if (!this.ReferencedStylesheets.Contains(styleSheetName))
            {
                this.ReferencedStylesheets.Add(styleSheetName);
            }
        }

        /// <summary>
        /// Renders the script references.
        /// </summary>
        /// <returns>
        /// HTML fragment with references to all registered script files
        /// </returns>
        public string RenderScriptReferences()
        {
            string templateName = InterviewContextData.Instance.UserTemplate;
            string themeName = InterviewContextData.Instance.UserTheme;
            string domainId = InterviewContextData.Instance.DomainId;
            // Context and device rules are read at render time, not when names were registered,
            // and the rules are reused for every lookup below. A name such as "survey" is looked
            // up as "survey.js" in the theme or template first. Only a null result falls back to
            // the default template, and a name neither resolver finds is dropped rather than
            // rendered as an empty tag.
            string[] deviceRules = this._rulesProvider.GetRuleValues(domainId, templateName).ToArray();

            // Both resolvers receive the registered name with the ".js" extension added.
            var scriptFilesList = this.ReferencedScriptFiles
                .Select(scriptFileName => new
                {
                    fileName = scriptFileName,
                    scriptFileName = string.Format(CultureInfo.InvariantCulture, "{0}.js", scriptFileName)
                })
                .Select(a =>
                    this._templateUrlResolver.LocateMostSpecificFileInThemeOrTemplate(domainId, templateName, themeName, a.scriptFileName, deviceRules) ??
                    this._templateUrlResolver.LocateScriptInDefaultTemplate(a.scriptFileName, deviceRules))
                .Where(url => !string.IsNullOrEmpty(url))
                .ToList();

            this._log.Verbose("Adding plugins support.");
            // Plugin scripts follow the resolved template scripts in the output. The list is
            // rebuilt on each call, so they are never doubled, and they are added even when no
            // name was registered.
            this.AddPluginsSupport(scriptFilesList);

            return RenderReferences(JavascriptLinkFormat, scriptFilesList);
        }

        /// <summary>
        /// Appends five fixed plugin URLs in a fixed order, built directly rather than resolved
        /// through the template resolver.
        /// </summary>
        private void AddPluginsSupport(List<string> scriptsFilesList)
        {
            this._log.Verbose("Inject javascript files to support plugins.");
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("nfield.capi.plugins"));
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("nfield.capi.plugin.commands"));
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("nfield.capi.plugin.commands.pollEnabler"));
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("nfield.capi.plugin.navigation"));
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("nfield.capi.plugin.eval"));
        }

        /// <summary>
        /// Adds ".js" to the plugin name and places it under the Scripts folder of a fixed local
        /// web server; invariant culture keeps the result independent of the device locale.
        /// </summary>
        private static string CreateScriptReferenceToLightWeightWebServer(string scriptFileName)
        {
            return string.Format(
                CultureInfo.InvariantCulture, 
                "http://127.0.0.1:8080/Scripts/{0}.js", 
                scriptFileName);
        }

        /// <summary>
        /// Writes each reference into the tag format on its own line; an empty list yields an empty
        /// string.
        /// </summary>
        private static string RenderReferences(string format, IEnumerable<string> list)
        {
            var stackBuilder = new StringBuilder();

            foreach (var reference in list)
            {
                stackBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, format, reference));
            }

            return stackBuilder.ToString();
        }

        /// <summary>
        /// Renders the style sheet references.
        /// </summary>
        /// <returns>
        /// HTML fragment with references to all registered stylesheets
        /// </returns>
        public string RenderStyleSheetReferences()
        {
            var allStylesheets = new List<string>();

            var templateName = InterviewContextData.Instance.UserTemplate;
            var themeName = InterviewContextData.Instance.UserTheme;
            var domainId = InterviewContextData.Instance.DomainId;
            string[] deviceRules = this._rulesProvider.GetRuleValues(domainId, templateName).ToArray();

            // Each name becomes "name.css" and collects every match: theme or template files
            // first, then default-template ones, and a name with no match adds nothing. Each
            // name's combined list is reversed before it is added, so default-template sheets come
            // first and theme or template sheets last. In the CSS cascade the later sheets then
            // win rules of equal specificity. Order between names follows registration.
            this.ReferencedStylesheets
                .Select(referencedStylesheet => new
                {
                    ReferencedStylesheet = referencedStylesheet,
                    StylesheetFileName = string.Format(CultureInfo.InvariantCulture, "{0}.css", referencedStylesheet)
                })
                .Select(_ => this._templateUrlResolver.LocateAllFilesInThemeOrTemplate(domainId, templateName, themeName, _.StylesheetFileName, deviceRules).Concat(
                    this._templateUrlResolver.LocateAllContentInDefaultTemplate(_.StylesheetFileName, deviceRules)))
                .Where(styleSheets => styleSheets.Any())
                .ToList()
                .ForEach(urls => allStylesheets.AddRange(urls.Reverse()));

            // With no registered or found stylesheets this returns an empty string.
            return RenderReferences(StylesheetLinkFormat, allStylesheets);
        }
    }
}
