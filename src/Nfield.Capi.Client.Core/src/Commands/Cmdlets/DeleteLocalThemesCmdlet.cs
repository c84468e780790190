/*
 * Deletes the given theme folders of one template. It resolves the themes root from the template's
 * domain id and name, then hands that path and the theme list to the invoker's DeleteFolders,
 * which routes to the folder-deletion cmdlet.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DeleteLocalThemes")]
	internal sealed class DeleteLocalThemesCmdlet : CmdletBase<DeleteLocalThemesParameters>
	{
		private readonly ICmdletInvoker _cmdletInvoker;
		private readonly IPathProvider _pathProvider;

		public DeleteLocalThemesCmdlet(ICmdletInvoker cmdletInvoker, IPathProvider pathProvider)
		{
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");

			_cmdletInvoker = cmdletInvoker;
			_pathProvider = pathProvider;
		}

		protected override void Execute(DeleteLocalThemesParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			var themesToDelete = parameters.ThemesToDelete;
			// TemplateInfo must be non-null, since both path parts are read from it.
			_cmdletInvoker.DeleteFolders(
				_pathProvider.TemplateThemesRootPath(parameters.TemplateInfo.DomainId, parameters.TemplateInfo.TemplateName),
				themesToDelete);
		}
	}
}
