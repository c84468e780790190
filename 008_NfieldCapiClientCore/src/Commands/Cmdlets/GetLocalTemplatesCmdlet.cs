/*
 * Returns the folder names under the current user's domain template root, which the path provider
 * derives from the domain ID, by delegating the listing through the cmdlet invoker's ListFolders
 * helper.
 */
using System.Collections.Generic;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetLocalTemplates")]
    internal sealed class GetLocalTemplatesCmdlet : CmdletWithResultBase<IEnumerable<string>>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IPathProvider _pathProvider;

        public GetLocalTemplatesCmdlet(ICmdletInvoker cmdletInvoker, IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");

            this._cmdletInvoker = cmdletInvoker;
            this._pathProvider = pathProvider;
        }

        protected override IEnumerable<string> Execute()
        {
            // Requires CurrentUser.Current to be set; each domain has its own template root, so
            // users of different domains see different lists.
            string domainId = CurrentUser.Current.DomainId;
            string templatePath = this._pathProvider.TemplateDomainRootPath(domainId);

            return CmdletInvokerExtensions.ListFolders(this._cmdletInvoker, templatePath);
        }
    }
}
