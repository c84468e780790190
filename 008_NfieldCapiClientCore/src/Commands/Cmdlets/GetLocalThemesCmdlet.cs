/*
 * Lists the theme folders of one template in the current user's domain. The path provider builds
 * the themes root from the domain ID and the template name given in the parameters, and the
 * listing is delegated through the cmdlet invoker's ListFolders helper.
 */
using System.Collections.Generic;
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetLocalThemes")]
    internal class GetLocalThemesCmdlet : CmdletWithResultBase<IEnumerable<string>, GetLocalThemesParameters>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IPathProvider _pathProvider;

        public GetLocalThemesCmdlet(ICmdletInvoker cmdletInvoker, IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");

            this._cmdletInvoker = cmdletInvoker;
            this._pathProvider = pathProvider;
        }

        protected override IEnumerable<string> Execute(GetLocalThemesParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            string templateName = parameters.TemplateName;
            // The domain comes from the signed-in user, not the parameters, so only the template
            // name is chosen by the caller.
            string domainId = CurrentUser.Current.DomainId;
            string templatePath = this._pathProvider.TemplateThemesRootPath(domainId, templateName);

            return CmdletInvokerExtensions.ListFolders(this._cmdletInvoker, templatePath);
        }
    }
}
