/*
 * Picks and renders a Razor partial view for an interview model by naming convention: a prefix
 * followed by a type name. Passing the model as dynamic lets the runtime choose the
 * RenderTypedPartial overload that matches its actual type. Screen, Paragraph, CategoryList, Open
 * and Segment get their own prefix rules, and any other type gets no prefix. Where a rendering
 * directive chose the prefix and rendering throws, the directive is cleared on the model and
 * rendering is retried with the default prefix. A failure with no directive set is rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Web;
using Nancy.ViewEngines.Razor;
using TordeRia.Nfield.Capi.Interviewing.Helpers;
using TordeRia.Nfield.Interviewing.Contracts.Data;

namespace TordeRia.Nfield.Interviewing.Extensions
{
	public static class RenderPartialExtensions
	{
		private const string Source = "TordeRia.Nfield.TemplateHelpers";

		/// <summary>
		/// A string.Format template in which doubled braces become literal JavaScript braces and
		/// {0} takes the error text. The script asks the command plugin to exit the interview
		/// without saving data after 2000 ms.
		/// </summary>
		private const string ErrorEndInterviewScript =
			"<script type='text/javascript'>\r\n\t\t\t\t  setTimeout(function () {{\r\n\t\t\t\t\t\t\tNFIELD.PLUGINS.commandPlugin.executeCommand('ExitInterview',\r\n\t\t\t\t\t\t\t\t{{ saveData: false, url: window.document.URL }},\r\n\t\t\t\t\t\t\t\tfunction () {{}},\r\n\t\t\t\t\t\t\t\tfunction () {{}});\r\n\t\t\t\t  }}, 2000);\r\n\t\t\t\t</script>\r\n\t\t\t\t<p>Error : {0}</p>";

		/// <summary>
		/// Renders the partial view needed for any of the content on the screen, by looking
		/// for a match in the prefix + type-name. Example  prefix Command, type 
		/// name Section, pattern is: CommandSection
		/// </summary>
		/// <param name="html">HTML Helper</param>
		/// <param name="model">Object model to look for</param>
		public static void RenderPartial(this HtmlHelper html, dynamic model)
		{
			RenderDynamicPartial(html, model);
		}

		private static string GetConventionBasedPartialViewName(object model, string prefix = null)
		{
			return GetConventionBasedPartialViewName(model.GetType().Name, prefix.NullAsEmpty());
		}

		private static string GetConventionBasedPartialViewName(string modelTypeName, string prefix = null)
		{
			// The prefix (argument 1) is placed before the type name (argument 0), and a null
			// prefix yields the bare type name.
			return String.Format(CultureInfo.InvariantCulture, "{1}{0}", modelTypeName, prefix.NullAsEmpty());
		}

		private static void RenderDynamicPartial(HtmlHelper html, dynamic model)
		{
			// Because model is dynamic, overload resolution happens at run time on the model's
			// actual type. A Paragraph therefore reaches the Paragraph overload, and unlisted
			// types fall to the object overload.
			RenderTypedPartial(html, model);
		}

		private static void RenderTypedPartial(HtmlHelper html, object model)
		{
			Ensure.ArgumentNotNull(html, "html");
			Ensure.ArgumentNotNull(model, "model");

			var partialViewName = GetConventionBasedPartialViewName(model);

			html.RenderPartial(partialViewName, model);
		}

		private static void RenderTypedPartial(HtmlHelper html, Screen model)
		{
			Ensure.ArgumentNotNull(html, "html");
			Ensure.ArgumentNotNull(model, "model");

			// The type part is fixed to Matrix rather than the model's type name, with the matrix
			// directive as the prefix.
			var partialViewName = GetConventionBasedPartialViewName("Matrix", model.MatrixExtensions.Directive.InitialCaps());
			try
			{
				html.RenderPartial(partialViewName, model);
			}
			catch
			{
				// Only a name chosen by a directive is retried. After the directive is cleared, a
				// second failure rethrows, so recursion stops after one retry.
				if (string.IsNullOrEmpty(model.MatrixExtensions.Directive)) throw;
				// This clears the directive on the model object itself, so later code using the
				// same model also sees it as null.
				model.MatrixExtensions.Directive = null;
				RenderTypedPartial(html, model);
			}
		}

		private static void RenderTypedPartial(HtmlHelper html, Paragraph model)
		{
			Ensure.ArgumentNotNull(html, "html");
			Ensure.ArgumentNotNull(model, "model");

			// A paragraph without contents uses the Empty prefix. Otherwise the prefix is the
			// display hint up to its first space.
			var partialViewName = model.Contents.Any()
							 ? GetConventionBasedPartialViewName(model, model.DisplayHint.SubstringUntil(' ').InitialCaps())
							 : GetConventionBasedPartialViewName(model, "Empty");

			html.RenderPartial(partialViewName, model);
		}

		private static void RenderTypedPartial(HtmlHelper html, CategoryList model)
		{
			Ensure.ArgumentNotNull(html, "html");
			Ensure.ArgumentNotNull(model, "model");

			// Same retry pattern as Screen: the directive is the prefix, and on failure it is
			// cleared and rendering falls back to the bare CategoryList name.
			var partialViewName = GetConventionBasedPartialViewName(model, model.RenderingDirective.InitialCaps());
			try
			{
				html.RenderPartial(partialViewName, model);
			}
			catch
			{
				if (string.IsNullOrEmpty(model.RenderingDirective)) throw;
				model.RenderingDirective = null;
				RenderTypedPartial(html, model);
			}
		}

		private static void RenderTypedPartial(HtmlHelper html, Open model)
		{
			Ensure.ArgumentNotNull(html, "html");
			Ensure.ArgumentNotNull(model, "model");

			// When no rendering directive is set, the display hint supplies the prefix, so the
			// retry after clearing the directive renders the display-hint partial.
			var partialViewName = GetConventionBasedPartialViewName(model, model.RenderingDirective.NullOrEmptyAs(model.DisplayHint).InitialCaps());

			try
			{
				html.RenderPartial(partialViewName, model);
			}
			catch
			{
				// A failure while rendering the display-hint partial is not retried.
				if (string.IsNullOrEmpty(model.RenderingDirective)) throw;
				model.RenderingDirective = null;
				RenderTypedPartial(html, model);
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "TordeRia.Nfield.Capi.Interviewing.Helpers.HtmlHelper.Raw(System.String)")]
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ExitInterview")]
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "javascript")]
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "setTimeout")]
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "saveData")]
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "executeCommand")]
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "commandPlugin")]
		private static void RenderTypedPartial(HtmlHelper html, Segment model )
		{
			Ensure.ArgumentNotNull( html,  "html" );
			Ensure.ArgumentNotNull( model, "model");

			// An Error directive skips partial lookup entirely. It writes the exit script with the
			// message that the questionnaire uses a feature the template does not support, then
			// returns.
			if( model.RenderingDirective == "Error")
			{
				var renderedScript = string.Format(CultureInfo.InvariantCulture, ErrorEndInterviewScript, TextResources.ErrorMessages.QuestionnaireUsesFeatureNotSupportedInTemplate.Message);

				html.View.Write(html.Raw(renderedScript));
				return;
			}

			// Without a directive, the prefix reflects the segment state, Active or InActive. That
			// default is also what the retry uses after a directive-based name fails.
			var partialViewName = GetConventionBasedPartialViewName(model, model.RenderingDirective.NullOrEmptyAs(model.IsActive ? "Active" : "InActive").InitialCaps());

			try
			{
				html.RenderPartial(partialViewName, model);
			}
			catch
			{
				if (string.IsNullOrEmpty(model.RenderingDirective)) throw;
				model.RenderingDirective = null;
				RenderTypedPartial(html, model);
			}
		}
	}
}
