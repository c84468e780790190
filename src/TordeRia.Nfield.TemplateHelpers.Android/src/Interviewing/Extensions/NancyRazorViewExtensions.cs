/*
 * Razor page extensions for interview templates. One renders the page body as the interview
 * screen. The other two record script and style-sheet names in the registry returned by the
 * resolved factory's Current property. Each method only null-checks the page before acting.
 */
using Nancy.ViewEngines.Razor;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Capi.Interviewing.Helpers;
using global::Nfield.Capi.Client.Core.TemplateHelpers;

namespace TordeRia.Nfield.Interviewing.Extensions
{
	public static class NancyRazorViewExtensions
	{
		/// <summary>
		/// Resolved once per type. Each Add call goes to whatever registry Current returns at the
		/// moment of the call.
		/// </summary>
		private static readonly IReferencedFilesRegistryFactory ReferencedFilesRegistryFactory = DependencyResolverProvider.Current.Resolve<IReferencedFilesRegistryFactory>();

		public static object RenderInterviewScreen(this NancyRazorViewBase page)
		{
			Ensure.ArgumentNotNull(page, "page");
			return page.RenderBody();
		}

		public static void AddScriptReference(this NancyRazorViewBase page, string scriptName)
		{
			Ensure.ArgumentNotNull(page, "page");
			ReferencedFilesRegistryFactory.Current.AddScriptReference(scriptName);
		}

		public static void AddStyleSheetReference(this NancyRazorViewBase page, string styleSheetName)
		{
			Ensure.ArgumentNotNull(page, "page");
			ReferencedFilesRegistryFactory.Current.AddStyleSheetReference(styleSheetName);
		}
	}
}
