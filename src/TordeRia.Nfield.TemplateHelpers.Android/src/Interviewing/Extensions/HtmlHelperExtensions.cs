/*
 * Razor helper extensions that write raw HTML into interview pages. They write script and
 * style-sheet reference tags produced by a shared registry's renderer, and hidden fields carrying
 * the current screen id and history order. BeginInterviewForm opens a POST form aimed at Interview
 * and at once writes those hidden fields inside it, so they are posted back with every submission.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq.Expressions;
using System.Net.Mime;
using System.Reflection;
using System.Resources;
using System.Text;
using Nancy.Helpers;
using Nancy.ViewEngines.Razor;
using TordeRia.Nfield.Capi.Interviewing.Helpers;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using TordeRia.DependencyInjection;
using global::Nfield.Capi.Client.Core.TemplateHelpers;

namespace TordeRia.Nfield.Interviewing.Extensions
{
	public static class HtmlHelperExtensions
	{
		/// <summary>
		/// Resolved once, when the class is first used, and shared by every call, so the dependency
		/// resolver must already be configured by then.
		/// </summary>
		private static readonly IReferencedFilesRegistryFactory Registry = DependencyResolverProvider.Current.Resolve<IReferencedFilesRegistryFactory>();

		#region References to content and script files

		public static IHtmlString RenderScriptReferences(this HtmlHelper htmlHelper, NancyRazorViewBase page)
		{
			Ensure.ArgumentNotNull(htmlHelper, "htmlHelper");
			Ensure.ArgumentNotNull(page, "page");

			var renderedScriptReferences = Registry.Renderer.RenderScriptReferences();

			// Raw keeps the renderer's markup from being HTML-encoded.
			return htmlHelper.Raw(renderedScriptReferences);
		}

		public static IHtmlString RenderStyleSheetReferences(this HtmlHelper htmlHelper, NancyRazorViewBase page)
		{
			Ensure.ArgumentNotNull(htmlHelper, "htmlHelper");
			Ensure.ArgumentNotNull(page, "page");

			var renderedStyleSheetReferences = Registry.Renderer.RenderStyleSheetReferences();

			return htmlHelper.Raw(renderedStyleSheetReferences);
		}

		#endregion References to content and script files

		#region Interview state variables

		public static IHtmlString RenderInterviewStateVariables(this HtmlHelper htmlHelper)
		{
			Ensure.ArgumentNotNull(htmlHelper, "htmlHelper");

			dynamic model = htmlHelper.Model;
			dynamic modelRendered = model;
			// A model exposing a Screen property is unwrapped, so the ids are read from the
			// screen. Otherwise the model itself must carry ScreenId and HistoryOrder, or the
			// dynamic access fails at run time.
			if (model.GetType().GetProperty("Screen") != null)
			{
				modelRendered = model.Screen;
			}

			var output = new StringBuilder();
			// Each hidden input is placed on its own line, with CRLF before, between and after
			// them.
			output.AppendFormat(CultureInfo.CurrentCulture, "\r\n{0}\r\n{1}\r\n", htmlHelper.Hidden("screenId", (object)modelRendered.ScreenId).ToHtmlString(),
								htmlHelper.Hidden("historyOrder", (object)modelRendered.HistoryOrder).ToHtmlString());

			return htmlHelper.Raw(output.ToString());
		}

		public static NancyForm BeginInterviewForm(this HtmlHelper htmlHelper)
		{
			Ensure.ArgumentNotNull(htmlHelper, "htmlHelper");

			var nancyForm = htmlHelper.BeginForm(string.Empty, "Interview", string.Empty, FormMethod.Post);
			// Written after BeginForm so the hidden inputs land inside the form element and are
			// submitted with it.
			htmlHelper.View.Write(htmlHelper.RenderInterviewStateVariables());
			return nancyForm;
		}

		#endregion Interview state variables
	}
}
