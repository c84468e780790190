/*
 * Collects the script and stylesheet names registered during an interview and turns them into HTML
 * link tags. Each name is resolved to a URL through the template URL resolver, using the current
 * interview's template, theme, domain and device rules from InterviewContextData. Rendering
 * scripts also appends a fixed set of plugin scripts served from a local web server.
 * ReferencedFilesRegistryFactory creates one registry and exposes it through two interfaces, one
 * for registering names and one for rendering them. The same registry therefore has to collect the
 * names before the render calls happen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.TemplateHelpers;
using Serilog;

namespace Nfield.Capi.Client.Core.Interviewing
{
    internal class ReferencedFilesRegistry : IReferencedFilesRegistry, IReferencedFileLinksRenderer
    {
        private readonly ILogger _log;
        private readonly ITemplateUrlResolver _templateUrlResolver;
        private readonly IRulesProvider _rulesProvider;
        /// <summary>
        /// Registration order is kept and later decides link order; the Add methods keep each name
        /// at most once.
        /// </summary>
        private readonly IList<string> _referencedScriptFiles = new List<string>();
        private readonly IList<string> _referencedStylesheets = new List<string>();
        /// <summary>
        /// The {0} placeholders receive resolved URLs through RenderReferences.
        /// </summary>
        private const string JavascriptLinkFormat =
            @"<script type=""text/javascript"" src=""{0}""></script>";
        private const string StylesheetLinkFormat =
            @"<link rel=""StyleSheet"" type=""text/css"" href=""{0}"" />";

        public ReferencedFilesRegistry(
            ITemplateUrlResolver templateUrlResolver, 
            IRulesProvider rulesProvider, 
            ILogger log)
        {
            Ensure.ArgumentNotNull(templateUrlResolver, "templateUrlResolver");
            Ensure.ArgumentNotNull(rulesProvider, "rulesProvider");
            Ensure.ArgumentNotNull(log, "log");
            this._templateUrlResolver = templateUrlResolver;
            this._rulesProvider = rulesProvider;
            this._log = log.ForContext(GetType());
        }

       /// <summary>
       /// Registering the same name twice keeps only the first entry, so "app" added twice renders
       /// one script tag.
       /// </summary>
       public void AddScriptReference(string scriptFileName)
        {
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

        /// <summary>
        /// Each registered name is looked up first in the theme or template, then in the default
        /// template. Names that neither lookup resolves, or that resolve to an empty URL, are
        /// dropped. The plugin scripts are then added after the registered ones, so they always
        /// load last.
        /// </summary>
        public string RenderScriptReferences()
        {
            var templateName = InterviewContextData.Instance.UserTemplate;
            var themeName = InterviewContextData.Instance.UserTheme;
            var domainId = InterviewContextData.Instance.DomainId;
            // The device rules are read once per render and shared by every lookup below.
            var deviceRules = _rulesProvider.GetRuleValues(domainId, templateName).ToArray();
            var linkedScripts = _referencedScriptFiles.Select(
                scriptFileName => new
                                    {
                                        fileName = scriptFileName,
                                        scriptFileName = string.Format(
                                            CultureInfo.InvariantCulture, "{0}.js", scriptFileName)
                                    }).
                Select(a => 
                    _templateUrlResolver.LocateMostSpecificFileInThemeOrTemplate(domainId, templateName, themeName, a.fileName, deviceRules)
                    ?? _templateUrlResolver.LocateScriptInDefaultTemplate(a.fileName, deviceRules)).
                Where(url => !string.IsNullOrEmpty(url)).ToList();

            _log.Debug("Adding plugins support.");
            AddPluginsSupport(linkedScripts);
            return RenderReferences(JavascriptLinkFormat, linkedScripts);
        }

        /// <summary>
        /// Always appends the same six scripts in this order, even when no script was registered.
        /// </summary>
        private void AddPluginsSupport(List<string> scriptsFilesList)
        {
            _log.Verbose("Inject javascript files to support plugins.");
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("jquery.localize"));
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("jquery.touchSwipe.min"));
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("nfield.capi.scripts.bundle.min"));
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("nfield.capi.plugin.eval"));
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("nfield.capi.interviewstate"));
            scriptsFilesList.Add(CreateScriptReferenceToLightWeightWebServer("nfield.capi.orientation"));
        }

        /// <summary>
        /// Builds the URL by inserting the bare name into the fixed local server path and adding
        /// ".js", so "jquery.localize" becomes ".../Scripts/jquery.localize.js".
        /// </summary>
        private static string CreateScriptReferenceToLightWeightWebServer(string scriptFileName)
        {
            return string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:8080/Scripts/{0}.js", scriptFileName);
        }

        /// <summary>
        /// Writes one formatted tag per entry, each followed by a line break. An empty list gives
        /// an empty string.
        /// </summary>
        private static string RenderReferences(string format, IEnumerable<string> list)
        {
            var html = new StringBuilder();
            foreach (var re in list)
            {
                html.AppendLine(string.Format(CultureInfo.InvariantCulture, format, re));
            }
            return html.ToString();
        }

        /// <summary>
        /// Unlike scripts, a stylesheet can yield several URLs: every match in the theme or
        /// template plus every match in the default template, looked up by name with ".css" added.
        /// </summary>
        public string RenderStyleSheetReferences()
        {
            var linkedStylesheets = new List<string>();
            
            var templateName = InterviewContextData.Instance.UserTemplate;
            var themeName = InterviewContextData.Instance.UserTheme;
            var domainId = InterviewContextData.Instance.DomainId;
            var deviceRules = _rulesProvider.GetRuleValues(domainId, templateName).ToArray();

            var registeredSheets = _referencedStylesheets.Select(
                referencedStylesheet => new
                                         {
                                             stylesheetName = referencedStylesheet,
                                             stylesheetFileName = string.Format(
                                                 CultureInfo.InvariantCulture, "{0}.css", referencedStylesheet)
                                         }
                ).Select(
                a => _templateUrlResolver.LocateAllFilesInThemeOrTemplate(domainId, templateName, themeName, a.stylesheetFileName, deviceRules).
                Concat(
                    _templateUrlResolver.LocateAllContentInDefaultTemplate(a.stylesheetFileName, deviceRules))).
                Where(styleSheets => styleSheets.Any());

            // The query is lazy, so the lookups run here, on every call.
            foreach (var styleSheets in registeredSheets)
            {
                // Reversing puts the default-template sheets first and the theme or template
                // sheets last. For one name with matches [theme, template] + [default], the output
                // is default, template, theme. Later links win in the CSS cascade.
                linkedStylesheets.AddRange(styleSheets.Reverse());
            }
            
            return RenderReferences(StylesheetLinkFormat, linkedStylesheets);
        }
    }

    /// <summary>
    /// Singleton holder of the current registry, so every consumer of this factory sees the same
    /// Current and Renderer.
    /// </summary>
    [Binding(typeof(IReferencedFilesRegistryFactory), Behavior = BindingBehavior.Singleton)]
    sealed class ReferencedFilesRegistryFactory : IReferencedFilesRegistryFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public ReferencedFilesRegistryFactory(
            IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            this._dependencyResolver = dependencyResolver;
        }

        /// <summary>
        /// Must run before Current or Renderer are read, because both stay null until then. Each
        /// call replaces both with whatever instance the resolver returns. They are set from the
        /// same object, so names added through Current show up in Renderer's output.
        /// </summary>
        public void CreateReferencedFileRegistry()
        {
            var registryInstance = _dependencyResolver.Resolve<ReferencedFilesRegistry>();
            Current = registryInstance;
            Renderer = registryInstance;
        }

        public IReferencedFileLinksRenderer Renderer { get; private set; }

        public IReferencedFilesRegistry Current { get; private set; }
    }
}
