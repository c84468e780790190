/*
 * Lists the templates available for a domain and the view types compiled into a template's
 * assembly. Template names come from the folder listing of the domain's template root, and view
 * names come from loading the chosen DLL and inspecting its types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(ITemplateExplorer), Behavior = BindingBehavior.Transient)]
    public class TemplateExplorer : ITemplateExplorer
    {
        private const string ViewBaseClass = "NancyInterviewWebViewPage";

        private readonly IPathProvider _pathProvider;
        private readonly IFileAccess _fileAccess;

        public TemplateExplorer(IPathProvider pathProvider, IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");

            _pathProvider = pathProvider;
            _fileAccess = fileAccess;
        }

        /// <summary>
        /// "DefaultTemplate" is always appended last, so the result is never empty even when the
        /// domain has no template folders.
        /// </summary>
        public IEnumerable<string> GetTemplateNames(string domainId)
        {
            var templatesDomainPath = _pathProvider.TemplateDomainRootPath(domainId);

            return _fileAccess.GetFolders(templatesDomainPath).Concat(new List<string> { "DefaultTemplate" });
        }
        
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Reflection.Assembly.LoadFrom")]
        public IEnumerable<string> GetViewNames(string templateName, string domainId)
        {
            var dllPath = (string.IsNullOrEmpty(templateName) || templateName == "DefaultTemplate") ? _pathProvider.DefaultTemplateDllFile : _pathProvider.TemplateDllFilePath(domainId, templateName);
            if (!_fileAccess.FileExists(dllPath))
            {
                return Enumerable.Empty<string>();
            }
            return
                Assembly.LoadFrom(dllPath).GetTypes().Where(
                    t => t.BaseType != null && t.BaseType.Name.Contains(ViewBaseClass)).Select(t => t.Name);
        }
    }
}
