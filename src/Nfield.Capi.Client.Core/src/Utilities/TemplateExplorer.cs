/*
 * Lists the templates available to a domain and the view types inside a template's assembly.
 * Template names are the folders under the domain's template root followed by a fixed default
 * name. View names come from loading the types of the template DLL and keeping those whose base
 * type name contains the view base class name.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    using System.Collections.Generic;
    using System.Linq;

    using TordeRia;
    using TordeRia.DependencyInjection;

    [Binding(typeof(ITemplateExplorer), Behavior = BindingBehavior.Transient)]
    public class TemplateExplorer : ITemplateExplorer
    {
        private readonly IPathProvider _pathProvider;

        private readonly IFileAccess _fileAccess;

        private readonly IAssemblyTypesLoader _assemblyTypesLoader;

        private const string ViewBaseClass = "NancyInterviewWebViewPage";

        private const string DefaultTemplateName = "DefaultTemplate";

        public TemplateExplorer(IAssemblyTypesLoader assemblyTypesLoader, IPathProvider pathProvider, IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(assemblyTypesLoader, nameof(assemblyTypesLoader));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));

            this._assemblyTypesLoader = assemblyTypesLoader;
            this._pathProvider = pathProvider;
            this._fileAccess = fileAccess;
        }

        /// <summary>
        /// The default name is appended after the folder names whether or not any folders exist.
        /// </summary>
        public IEnumerable<string> GetTemplateNames(string domainId)
        {
            var root = this._pathProvider.TemplateDomainRootPath(domainId);

            var loadedTemplateNames = this._fileAccess.GetFolders(root);

            return loadedTemplateNames.Concat(new List<string> { DefaultTemplateName });
        }

        public IEnumerable<string> GetViewNames(string templateName, string domainId)
        {
            // A null or empty name, or the default name, selects the shared default DLL; any other
            // name maps to that domain's template DLL.
            var dllPath = string.IsNullOrEmpty(templateName) || templateName == DefaultTemplateName ?
                              this._pathProvider.DefaultTemplateDllFile : this._pathProvider.TemplateDllFilePath(domainId, templateName);

            // A missing DLL yields an empty sequence instead of an attempt to load it.
            if (!this._fileAccess.FileExists(dllPath))
            {
                return Enumerable.Empty<string>();
            }

            // Uses a substring match on the base type's simple name, so any base name containing
            // it counts. Types without a base type are skipped. The filtering and the name
            // projection run lazily when enumerated.
            var templates = this._assemblyTypesLoader.GetAssemblyTypes(dllPath).Where(t => t.BaseType != null && t.BaseType.Name.ContainsSubstring(ViewBaseClass));
            return templates.Select(t => t.Name);
        }
    }
}
