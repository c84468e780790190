/*
 * Adds up the bytes needed to refresh templates. The default template's size is always counted.
 * For each server template, its own file size is added when HasTemplateChanged is set. The sizes
 * of any of its themes that the template writer reports as changed, judged by theme, template,
 * domain and content MD5, are added as well.
 */
using System.Linq;
using TordeRia;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DetermineTemplateDownloadSize")]
	internal class DetermineTemplateDownloadSizeCmdlet : CmdletWithResultBase<long>
	{
		private readonly ICmdletInvoker _cmdletInvoker;
		private readonly ITemplateWriter _templateWriter;

		public DetermineTemplateDownloadSizeCmdlet(ICmdletInvoker cmdletInvoker, ITemplateWriter templateWriter)
		{
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			Ensure.ArgumentNotNull(templateWriter, "templateWriter");

			_cmdletInvoker = cmdletInvoker;
			_templateWriter = templateWriter;
		}

		protected override long Execute()
		{
			long totalFileSizes = 0;

			// Add the default template
			totalFileSizes += _cmdletInvoker.GetFileSizeOfDefaultTemplate();

			// Add all server templates
			var templates = _cmdletInvoker.GetServerTemplates().ToList();
			// Themes are checked even when the template itself is unchanged, so a template can
			// contribute theme bytes alone.
			foreach (var template in templates)
			{
				// First check if Template has changed
				if (template.HasTemplateChanged)
					totalFileSizes += template.FileSize;
				
				// Add the total file sizes of all changed themes
				var changedthemes = template.Themes.Where(theme => _templateWriter.HasThemeChanged(theme.ThemeName, theme.Template.TemplateName, theme.Template.DomainId, theme.ContentMD5));
				// A template with no changed themes adds 0 here.
				totalFileSizes += changedthemes.Sum(t => t.FileSize);
			}

			return totalFileSizes;
		}
	}
}
