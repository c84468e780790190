/*
 * Collects the script and stylesheet names a rendered page asks for and turns them into HTML tags.
 * The factory resolves one registry and publishes it as both Current, where names are added, and
 * Renderer, which writes the tags. Both views share the same lists until
 * CreateReferencedFileRegistry is called again. Rendering reads the template, theme and domain
 * from InterviewContextData, whose domain id StartAsync sets, and looks each file up in that theme
 * or template.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.TemplateHelpers;
using Serilog;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IReferencedFilesRegistryFactory), Behavior = BindingBehavior.Singleton)]
    sealed class ReferencedFilesRegistryFactory : IReferencedFilesRegistryFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public ReferencedFilesRegistryFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, nameof(dependencyResolver));

            _dependencyResolver = dependencyResolver;
        }

        /// <summary>
        /// Until this runs, Current and Renderer are both null; each call replaces them with the
        /// registry the container resolves.
        /// </summary>
        public void CreateReferencedFileRegistry()
        {
            var registry = _dependencyResolver.Resolve<ReferencedFilesRegistry>();
            Current = registry;
            Renderer = registry;
        }

        public IReferencedFileLinksRenderer Renderer { get; private set; }

        public IReferencedFilesRegistry Current { get; private set; }
    }

    internal class ReferencedFilesRegistry : IReferencedFilesRegistry, IReferencedFileLinksRenderer
    {
        private const string JavascriptLinkFormat = @"<script type=""text/javascript"" src=""{0}""></script>";
        private const string StylesheetLinkFormat = @"<link rel=""StyleSheet"" type=""text/css"" href=""{0}"" />";

        private readonly ILogger _log;
        private readonly ITemplateUrlResolver _templateUrlResolver;
        /// <summary>
        /// Names are stored without an extension, in first-added order; the render methods append
        /// .js or .css when looking them up.
        /// </summary>
        private readonly IList<string> _referencedScriptFiles = new List<string>();
        private readonly IList<string> _referencedStylesheets = new List<string>();

        public ReferencedFilesRegistry(ITemplateUrlResolver templateUrlResolver, ILogger log)
        {
            Ensure.ArgumentNotNull(templateUrlResolver, nameof(templateUrlResolver));
            Ensure.ArgumentNotNull(log, nameof(log));

            _templateUrlResolver = templateUrlResolver;
            _log = log.ForContext(GetType());
        }

        public void AddScriptReference(string scriptFileName)
        {
            // Duplicates are skipped by an exact, case-sensitive match, so each name renders once,
            // but 'app' and 'App' would both be kept.
            if (!_referencedScriptFiles.Contains(scriptFileName))
            {
                _referencedScriptFiles.Add(scriptFileName);
            }
        }

        public void AddStyleSheetReference(string styleSheetName)
        {
            if (!_referencedStylesheets.Contains(styleSheetName))
            {
                _referencedStylesheets.Add(styleSheetName);
            }
        }

        public string RenderScriptReferences()
        {
            // get relevant link from survey
            var templateName = InterviewContextData.Instance.UserTemplate;
            var themeName = InterviewContextData.Instance.UserTheme;
            var domainId = InterviewContextData.Instance.DomainId;

            // LightWeightWebServer
            var changedList = new List<string>
            {
                CreateScriptReferenceToLightWeightWebServer("nfield.capi.templates.compat"),
            };
            
            // Output order is fixed: the compat script first, then each referenced script found in
            // the theme or template or else in the default template, then the plugin support
            // scripts. Null or empty results are dropped, so a name found nowhere produces no tag.
            var scriptlist = changedList.Concat(_referencedScriptFiles
                .Select(i => _templateUrlResolver.LocateFileInThemeOrTemplate(domainId, templateName, themeName, $"{i}.js") ?? _templateUrlResolver.LocateScriptInDefaultTemplate($"{i}.js"))
                .Concat(GetPluginsSupportScriptReferences())
                .Where(i => !i.IsNullOrEmpty()));

            // Render them into a string
            return RenderReferences(JavascriptLinkFormat, scriptlist);
        }

        /// <summary>
        /// These six scripts come from the local server's script folder and are added on every
        /// RenderScriptReferences call, whatever was referenced.
        /// </summary>
        private List<string> GetPluginsSupportScriptReferences()
        {
            _log.Verbose("Inject javascript files to support plugins.");

            return new List<string>
            {
                CreateScriptReferenceToLightWeightWebServer("jquery.localize"),
                CreateScriptReferenceToLightWeightWebServer("jquery.touchSwipe.min"),
                CreateScriptReferenceToLightWeightWebServer("nfield.capi.scripts.bundle.min"),
                CreateScriptReferenceToLightWeightWebServer("nfield.capi.plugin.eval"),
                CreateScriptReferenceToLightWeightWebServer("nfield.capi.orientation"),
                CreateScriptReferenceToLightWeightWebServer("nfield.capi.interviewstate"),
            };
        }

        private static string CreateScriptReferenceToLightWeightWebServer(string scriptFileName)
        {
            // Example: 'jquery.localize' becomes the local server's Scripts/jquery.localize.js
            // URL.
            return string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:8080/Scripts/{0}.js", scriptFileName);
        }

        private static string RenderReferences(string format, IEnumerable<string> list)
        {
            var builder = new StringBuilder();
            foreach (var file in list)
            {
                // Each tag goes on its own line; an empty list yields an empty string.
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, format, file));
            }
            return builder.ToString();
        }

        public string RenderStyleSheetReferences()
        {
            // get relevant link from survey
            var templateName = InterviewContextData.Instance.UserTemplate;
            var themeName = InterviewContextData.Instance.UserTheme;
            var domainId = InterviewContextData.Instance.DomainId;

            // Unlike scripts, one stylesheet name can yield several links, because every matching
            // content file found is kept, with empty entries removed.
            var stylesheets = _referencedStylesheets
                .SelectMany(i => _templateUrlResolver.LocateAllContentFiles(domainId, templateName, themeName, $"{i}.css"))
                .Where(i => !i.IsNullOrEmpty());
            
            // Render them into a string
            return RenderReferences(StylesheetLinkFormat, stylesheets);
        }
    }
}
