/*
 * Returns the names of the template folders for the current user's domain. It resolves the
 * domain's template root through the path provider and hands the listing to the cmdlet invoker.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("GetLocalTemplates")]
	internal sealed class GetLocalTemplatesCmdlet : CmdletWithResultBase<IEnumerable<string>>
	{
		private readonly ICmdletInvoker _cmdletInvoker;
		private readonly IPathProvider _pathProvider;
		private readonly ICurrentUser _currentUser;

		public GetLocalTemplatesCmdlet(ICmdletInvoker cmdletInvoker, IPathProvider pathProvider, ICurrentUser currentUser)
		{
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");
			Ensure.ArgumentNotNull(currentUser, "currentUser");

			_cmdletInvoker = cmdletInvoker;
			_pathProvider = pathProvider;
			_currentUser = currentUser;
		}

		/// <summary>
		/// The domain comes from the current user each time this runs, not from a parameter. There
		/// is no existence check here, so the result for a missing root depends on the invoker's
		/// ListFolders.
		/// </summary>
		protected override IEnumerable<string> Execute()
		{
			var domainId = _currentUser.DomainId;
			var templatesPath = _pathProvider.TemplateDomainRootPath(domainId);
			return _cmdletInvoker.ListFolders(templatesPath);
		}
	}
}
