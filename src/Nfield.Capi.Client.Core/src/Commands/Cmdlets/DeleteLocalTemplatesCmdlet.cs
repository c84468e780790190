/*
 * Deletes the given template folders for one domain. It resolves the domain's template root path
 * and passes it with the template list to the invoker's DeleteFolders. That call goes through the
 * folder-deletion cmdlet rather than touching the disk here.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DeleteLocalTemplates")]
	internal sealed class DeleteLocalTemplatesCmdlet : CmdletBase<DeleteLocalTemplatesParameters>
	{
		private readonly ICmdletInvoker _cmdletInvoker;
		private readonly IPathProvider _pathProvider;

		public DeleteLocalTemplatesCmdlet(ICmdletInvoker cmdletInvoker, IPathProvider pathProvider)
		{
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");

			_cmdletInvoker = cmdletInvoker;
			_pathProvider = pathProvider;
		}

		protected override void Execute(DeleteLocalTemplatesParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			string domainId = parameters.DomainId;
			var templatesToDelete = parameters.TemplatesToDelete;

			// Folder names are taken relative to the domain's template root, not the application
			// root.
			_cmdletInvoker.DeleteFolders(_pathProvider.TemplateDomainRootPath(domainId), templatesToDelete);
		}
	}
}
