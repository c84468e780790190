/*
 * Returns the theme folders of one named template in the current user's domain. The template name
 * comes from the parameters, the domain from the current user, and the path provider combines them
 * into the themes root. The invoker then lists that root.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("GetLocalThemes")]
	internal class GetLocalThemesCmdlet : CmdletWithResultBase<IEnumerable<string>, GetLocalThemesParameters>
	{
		private readonly ICmdletInvoker _cmdletInvoker;
		private readonly IPathProvider _pathProvider;
		private readonly ICurrentUser _currentUser;

		public GetLocalThemesCmdlet(ICmdletInvoker cmdletInvoker, IPathProvider pathProvider, ICurrentUser currentUser)
		{
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");
			Ensure.ArgumentNotNull(currentUser, "currentUser");

			_cmdletInvoker = cmdletInvoker;
			_pathProvider = pathProvider;
			_currentUser = currentUser;
		}

		protected override IEnumerable<string> Execute(GetLocalThemesParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			var templateName = parameters.TemplateName;
			var domainId = _currentUser.DomainId;
			// Unlike GetLocalMedia, this does not check that the folder exists first, so the
			// outcome for an unknown template name rests with the path provider and the invoker.
			var themesPath = _pathProvider.TemplateThemesRootPath(domainId, templateName);
			return _cmdletInvoker.ListFolders(themesPath);
		}
	}
}
