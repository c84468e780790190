/*
 * Fetches the template list from the server and turns it into local TemplateInfo objects tagged
 * with the current user's domain. Each template's theme list points back to its parent template.
 * ExecuteAsync then consults the template writer to flag each template as new or changed and each
 * theme as changed. It returns the same mapped objects it flagged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using ThemeInfo = TordeRia.Nfield.Capi.Interviewing.Service.Client.ThemeInfo;
using TemplateInfo = Nfield.Capi.Client.Core.ClientData.TemplateInfo;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("GetServerTemplates")]
	internal sealed class GetServerTemplatesCmdlet : CmdletWithResultBaseAsync<IEnumerable<TemplateInfo>>
	{
		private readonly ITemplateWriter _templateWriter;
		private readonly ITemplatesClient _templatesClient;
		private readonly ICurrentUser _currentUser;

		public GetServerTemplatesCmdlet(
			ITemplateWriter templateWriter,
			ITemplatesClient templatesClient,
			ICurrentUser currentUser)
		{
			Ensure.ArgumentNotNull(templateWriter, "templateWriter");
			Ensure.ArgumentNotNull(templatesClient, "templatesClient");
			Ensure.ArgumentNotNull(currentUser, "currentUser");

			_templateWriter = templateWriter;
			_templatesClient = templatesClient;
			_currentUser = currentUser;
		}

		protected override async Task<IEnumerable<TemplateInfo>> ExecuteAsync()
		{
			// Retrieve the information about the templates on the server and map it into the local domain
			// objects
			var templates = MapTemplates(await _templatesClient.GetAsync(CancellationToken).ConfigureAwait(false), _currentUser);

			// Determine if the template is new on the client ( when it is not present in the local drive)
			// Determine if the template has changed on the client (by comparing the MD5 of the template with
			// the one we have at the server being retrieved here).
			foreach (var template in templates)
			{
				// IsNewTemplate and HasTemplateChanged are computed independently, so a template
				// absent locally is still checked for changes by the writer.
				var existsTemplate = _templateWriter.ExistsTemplate(template.TemplateName, template.DomainId);
				template.IsNewTemplate = !existsTemplate;
				template.HasTemplateChanged =
					_templateWriter.HasTemplateChanged(template.TemplateName, template.DomainId, template.ContentMD5);
				foreach (var theme in template.Themes)
				{
					// For themes built by MapThemes, Template is the owning template, so this is
					// the same name as template.TemplateName. The null-conditional only matters
					// for a theme whose Template was left null.
					theme.HasThemeChanged = _templateWriter.HasThemeChanged(theme.ThemeName,
						theme.Template?.TemplateName, template.DomainId, theme.ContentMD5);
				}
			}
			return templates;
		}


		/// <summary>
		/// A null server collection maps to an empty list, so ExecuteAsync's loop simply does
		/// nothing.
		/// </summary>
		internal static List<TemplateInfo> MapTemplates(ICollection<TordeRia.Nfield.Capi.Interviewing.Service.Client.TemplateInfo> serverTemplates, ICurrentUser currentUser)
		{
			if (serverTemplates == null)
				return new List<TemplateInfo>();

			// ToList matters: ExecuteAsync sets flags on these objects in place. A lazy Select
			// would build fresh objects on every enumeration, and the returned templates would
			// lose those flags.
			return serverTemplates.Select(template =>
			{
				var templateInfo = new TemplateInfo(currentUser.DomainId)
				{
					TemplateId = template.TemplateId,
					TemplateName = template.TemplateName,
					ContentMD5 = template.ContentMD5,
					FileSize = template.FileSize,
					TemplateRules = template.TemplateRules,
					SharedAccessUrl = template.SharedAccessUrl
				};
				// Themes are assigned after the object initializer because MapThemes needs the
				// finished templateInfo to set each theme's back-reference.
				templateInfo.Themes = MapThemes(template.Themes, templateInfo);
				return templateInfo;
			}).ToList();
		}

		/// <summary>
		/// Maps server themes to local ThemeInfo objects, each referring to the given parent
		/// template. A null input gives an empty list.
		/// </summary>
		internal static ICollection<Capi.Client.Core.ClientData.ThemeInfo> MapThemes(ICollection<ThemeInfo> themes,
			TemplateInfo templateInfo)
		{
			if (themes == null)
				return new List<Capi.Client.Core.ClientData.ThemeInfo>();

			return themes.Select(theme => new Capi.Client.Core.ClientData.ThemeInfo
			{
				TemplateId = theme.TemplateId,
				ThemeId = theme.ThemeId,
				ThemeName = theme.ThemeName,
				ContentMD5 = theme.ContentMD5,
				FileSize = theme.FileSize,
				SharedAccessUrl = theme.SharedAccessUrl,
				Template = templateInfo
			}).ToList();
		}
	}
}
