/*
 * Turns interview contract objects (open questions, category lists, segments, styles, error
 * messages) into HTML attribute fragments, input names, CSS rules and a JavaScript object literal
 * for Razor views. Markup helpers return IHtmlString through HtmlHelper.Raw, so whatever they
 * build is written into the page unencoded. Constraint lookups all go through GetConstraintValue,
 * which yields an empty string for a missing constraint, so absent settings become empty
 * attributes rather than nulls. CreateParentingStructure must run on an InterviewResult before the
 * segment data-attribute helper, because that helper climbs from segment to screen to interview
 * result through back-references that only this walk assigns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using TordeRia.Nfield.Capi.Interviewing.Helpers;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using Nancy.ViewEngines.Razor;
using StringExtensions = TordeRia.StringExtensions;

namespace TordeRia.Nfield.Interviewing.Extensions
{
	public static class ContractExtensions
	{
		[SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "For now we only support languages that support default parameters")]
		public static IHtmlString AsHtmlId(this string value, HtmlHelper html, string prefix = null, string suffix = null)
		{
			Ensure.ArgumentNotNull(html, "html");
			// An empty or null value yields no markup at all. Otherwise prefix, value and suffix
			// are joined inside a leading-space id attribute, and the whole fragment, attribute
			// name included, goes through ToInvariantLower.
			return html.Raw(StringExtensions.IsNullOrEmpty(value) ? string.Empty : string.Format(CultureInfo.InvariantCulture, " id=\"{0}{1}{2}\"", StringExtensions.NullAsEmpty(prefix), value, StringExtensions.EmptyAsNull(suffix)).ToInvariantLower());
		}

		public static IHtmlString AddDataAttributes(this Open open, HtmlHelper html)
		{
			Ensure.ArgumentNotNull(html, "html");
			Ensure.ArgumentNotNull(open, "open");

			// Chooses the attribute set from the InputType constraint; a missing constraint or any
			// value other than line, number or alpha falls through to empty markup.
			switch (open.Constraints.GetConstraintValue("InputType").ToInvariantLower())
			{
				case "line":
					return AddLineDataAttributes(open, html);
				case "number":
					return AddNumberDataAttributes(open, html);
				case "alpha":
					return AddAlphaDataAttributes(open, html);
			}
			return html.Raw(string.Empty);
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "TordeRia.Nfield.Capi.Interviewing.Helpers.HtmlHelper.Raw(System.String)")]
		public static IHtmlString AddNumberDataAttributes(this Open open, HtmlHelper html)
		{
			Ensure.ArgumentNotNull(open, "open");
			Ensure.ArgumentNotNull(html, "html");

			var numberOfDecimals = open.Constraints.GetConstraintValue("numberOfDecimals");
			var fractionLength = open.Constraints.GetConstraintValue("fractionLength");
			var min = open.Constraints.GetConstraintValue("minimum");
			var max = open.Constraints.GetConstraintValue("maximum");
			var range = open.Constraints.GetConstraintValue("range");

			// Each rendering option becomes data-key="value" with the key normalized and the value
			// inserted as given.
			var directiveCollection = open.RenderingOptions.Select(directive => string.Format(CultureInfo.InvariantCulture, "data-{0}=\"{1}\"", directive.Key.ToInvariantLower(), directive.Value));

			// All five attributes are always written, empty when their constraint is absent, e.g.
			// no minimum gives data-minimum="". With no rendering options the fragment ends in a
			// single trailing space.
			return html.Raw(string.Format(CultureInfo.InvariantCulture, "data-fraction-length=\"{0}\" data-number-of-decimals=\"{1}\" data-minimum=\"{2}\" data-maximum=\"{3}\" data-range=\"{4}\" {5}", fractionLength, numberOfDecimals, min, max, range, string.Join(" ", directiveCollection)));
		}

		public static IHtmlString AddDataAttributes(this CategoryList list, HtmlHelper html)
		{
			Ensure.ArgumentNotNull(list, "list");
			Ensure.ArgumentNotNull(html, "html");

			var min = list.Constraints.GetConstraintValue("minimum");
			var max = list.Constraints.GetConstraintValue("maximum");

			var dataAttributes = new StringBuilder();

			// Unlike the number helper, minimum and maximum are only emitted when set. Each
			// fragment carries its own leading space, so the result can follow the element name
			// directly.
			if (!min.IsNullOrEmpty())
				dataAttributes.AppendFormat(CultureInfo.InvariantCulture, " data-minimum=\"{0}\"", min);
			if (!max.IsNullOrEmpty())
				dataAttributes.AppendFormat(CultureInfo.InvariantCulture, " data-maximum=\"{0}\"", max);

			foreach (var directive in list.RenderingOptions)
				dataAttributes.AppendFormat(CultureInfo.InvariantCulture, " data-{0}=\"{1}\"", directive.Key.ToInvariantLower(), directive.Value);

			return html.Raw(dataAttributes.ToString());
		}

		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "maxlength")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "TordeRia.Nfield.Capi.Interviewing.Helpers.HtmlHelper.Raw(System.String)")]
		public static IHtmlString AddAlphaDataAttributes(this Open open, HtmlHelper html)
		{
			Ensure.ArgumentNotNull(open, "open");
			Ensure.ArgumentNotNull(html, "html");

			var directiveCollection = open.RenderingOptions.Select(directive => string.Format(CultureInfo.InvariantCulture, "data-{0}=\"{1}\"", directive.Key.ToInvariantLower(), directive.Value));
			var inputLength = open.Constraints.GetConstraintValue("inputLength");

			// maxlength comes from inputLength and is empty when that constraint is missing.
			return html.Raw(string.Format(CultureInfo.InvariantCulture, "maxlength=\"{0}\" {1}", inputLength, string.Join(" ", directiveCollection)));
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "TordeRia.Nfield.Capi.Interviewing.Helpers.HtmlHelper.Raw(System.String)")]
		public static IHtmlString AddLineDataAttributes(this Open open, HtmlHelper html)
		{
			Ensure.ArgumentNotNull(html, "html");
			Ensure.ArgumentNotNull(open, "open");

			var maximum = open.Constraints.GetConstraintValue("maximum");
			// The answer is HTML-encoded because it is placed inside a double-quoted attribute;
			// with no answer, data-value is empty.
			var value = (open.Answer != null ? WebUtility.HtmlEncode(open.Answer.Value) : string.Empty);
			return html.Raw(string.Format(CultureInfo.InvariantCulture, "data-max=\"{0}\" data-value=\"{1}\"", maximum, value));
		}

		public static string GetConstraintValue(this IEnumerable<Constraint> constraints, string name)
		{
			Ensure.ArgumentNotNull(constraints, "constraints");

			// Names match case-insensitively and the first match wins when a name repeats. The
			// returned value is passed through ToInvariantLower, so callers compare against
			// lower-case literals.
			var constraint = constraints.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
			return (constraint != null ? constraint.Value.ToInvariantLower() : string.Empty);
		}

		public static string NameForInput(this Category category)
		{
			Ensure.ArgumentNotNull(category, "category");

			string categoryName = category.CategoryId.ToInvariantLower();
			// Exclusive categories are named from the part of the id that SubstringUntil keeps
			// before '-', so such categories can share one input name, which groups radio inputs
			// in HTML.
			if (IsExclusive(category.Constraints))
			{
				categoryName = categoryName.SubstringUntil('-');
			}

			return string.Format(CultureInfo.InvariantCulture, "answer-{0}", categoryName);
		}

		[SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
		public static string NameForInput(this Open open)
		{
			Ensure.ArgumentNotNull(open, "open");
			string answerName = open.ParagraphContentId.ToInvariantLower();

			return string.Format(CultureInfo.InvariantCulture, "answer-{0}", answerName);
		}

		public static bool IsExclusive(this IEnumerable<Constraint> constraints)
		{
			// A null or empty constraint list counts as not exclusive.
			if (constraints == null || !constraints.Any())
			{
				return false;
			}
			var exclusiveValue = GetConstraintValue(constraints, "exclusive");

			// Only a value equal to "True" ignoring case counts, e.g. "TRUE" gives true while
			// "yes" or "1" gives false.
			return
				(!exclusiveValue.IsNullOrEmpty()) &&
				(bool.TrueString.Equals(exclusiveValue, StringComparison.OrdinalIgnoreCase));
		}

		public static string RenderInputType(this Category category)
		{
			Ensure.ArgumentNotNull(category, "category");
			// Pairs with NameForInput: exclusive categories render as radio inputs, all others as
			// checkboxes.
			return (IsExclusive(category.Constraints) ? "radio" : "checkbox");
		}

		public static string RenderCheckedAttribute(this Category category)
		{
			Ensure.ArgumentNotNull(category, "category");

			// Any answer object, whatever its value, marks the category as checked. The leading
			// space lets the result follow other attributes.
			return (category.Answer != null ? " checked=checked" : string.Empty);
		}

		public static string ToCssString(this IEnumerable<Style> styles)
		{
			Ensure.ArgumentNotNull(styles, "styles");
			// Rules are concatenated with no separator.
			return string.Join(string.Empty, styles.Select(style => style.ToCssString()));
		}

		public static string ToCssString(this Style style)
		{
			Ensure.ArgumentNotNull(style, "style");
			// Produces one rule per style, e.g. StyleId "s1", FontName Arial, size 12 with no
			// flags or colours gives .style-s1{font-family:Arial;font-size:12pt;}; the doubled
			// braces are literal braces in the format string.
			return string.Format(CultureInfo.InvariantCulture, ".style-{0}{{{1}}}", style.StyleId.ToInvariantLower(), string.Join(string.Empty, style.GetStyles()));
		}

		public static string ToJavaScript(this IEnumerable<ErrorMessage> errorMessages)
		{
			Unused.Parameter(errorMessages);
			// Entries are joined with commas into one assignment, e.g. Id required with message
			// "Can't" gives ErrorMessages = { required: 'Can\'t' };.
			return string.Format(CultureInfo.InvariantCulture, "ErrorMessages = {{ {0} }};", string.Join(",", errorMessages.Select(errorMessage => errorMessage.ToJavaScript())));
		}

		static string ToJavaScript(this ErrorMessage errorMessage)
		{
			// The message is wrapped in single quotes, so single quotes inside it are escaped
			// first; the Id is written bare as a key.
			return string.Format(CultureInfo.InvariantCulture, "{0}: '{1}'", errorMessage.Id, EscapeQuotes(errorMessage.MessageFormat));
		}

		static string EscapeQuotes(this string @string)
		{
			return @string.Replace("'", "\\'");
		}

		public static string ErrorVisibility(this Segment segment)
		{
			Ensure.ArgumentNotNull(segment, "segment");
			// The leading space lets the result be appended to an existing class attribute value.
			return (segment.ValidationError != ValidationErrorCodes.None ? " error" : string.Empty);
		}

		public static IHtmlString AddDataAttributes(this Segment segment, HtmlHelper html)
		{
			Ensure.ArgumentNotNull(segment, "segment");
			Ensure.ArgumentNotNull(html, "html");

			// Null rendering options are treated as an empty set.
			var renderingOptions = segment.RenderingOptions ?? Enumerable.Empty<KeyValuePair<string, string>>();

			// Survey and interview ids come first, then the rendering options; any "class" option
			// is left out here because AdditionalClassString supplies it for the class attribute.
			var options =
				from directive in CreateInterviewOptions(segment).Concat(renderingOptions).Where(directive => !directive.Key.Equals("class", StringComparison.OrdinalIgnoreCase))
				select string.Format(CultureInfo.InvariantCulture, "data-{0}=\"{1}\"", directive.Key.ToInvariantLower(), directive.Value);

			return html.Raw(string.Join(" ", options));
		}

		/// <summary>
		/// Lazy iterator: segment.Screen.InterviewResult is only read when the options are
		/// enumerated by string.Join, and it needs the back-references from
		/// CreateParentingStructure.
		/// </summary>
		private static IEnumerable<KeyValuePair<string, string>> CreateInterviewOptions(Segment segment)
		{
			yield return new KeyValuePair<string, string>("surveyId", segment.Screen.InterviewResult.SurveyId);
			yield return new KeyValuePair<string, string>("interviewId", segment.Screen.InterviewResult.InterviewId);
		}

		public static string AdditionalClassString(this Segment segment)
		{
			Ensure.ArgumentNotNull(segment, "segment");

			// Returns the first "class" option matched ignoring case, or an empty string when
			// there is none.
			return (segment.RenderingOptions ?? Enumerable.Empty<KeyValuePair<string, string>>())
				.Where(directive => directive.Key.Equals("class", StringComparison.OrdinalIgnoreCase))
				.Select(directive => directive.Value)
				.FirstOrDefault().NullAsEmpty();
		}

		public static IEnumerable<string> GetStyles(this Style style)
		{
			Ensure.ArgumentNotNull(style, "style");
			yield return string.Format(CultureInfo.InvariantCulture, "font-family:{0};", style.FontName);
			yield return string.Format(CultureInfo.InvariantCulture, "font-size:{0}pt;", style.FontSizeInPoints);
			// Bold and italic are independent; strikeout and underline share one text-decoration,
			// so both set give "line-through underline" and not two competing declarations.
			if (!style.FontStyle.Is(FontStyles.None))
			{
				if (style.FontStyle.Has(FontStyles.Bold))
					yield return "font-weight:bolder;";
				if (style.FontStyle.Has(FontStyles.Italic))
					yield return "font-style:italic;";
				if (style.FontStyle.Has(FontStyles.Strikeout) && style.FontStyle.Has(FontStyles.Underline))
					yield return "text-decoration:line-through underline;";
				else if (style.FontStyle.Has(FontStyles.Strikeout))
					yield return "text-decoration:line-through;";
				else if (style.FontStyle.Has(FontStyles.Underline))
					yield return "text-decoration:underline;";
			}

			// A colour of zero is treated as unset and emits nothing; other values are read as
			// packed ARGB integers and converted with ColorTranslator.ToHtml.
			if (style.BackgroundColor != 0)
			{
				yield return string.Format(CultureInfo.InvariantCulture, "background-color:{0};", ColorTranslator.ToHtml(Color.FromArgb(style.BackgroundColor)));
			}
			if (style.ForegroundColor != 0)
			{
				yield return string.Format(CultureInfo.InvariantCulture, "color:{0};", ColorTranslator.ToHtml(Color.FromArgb(style.ForegroundColor)));
			}
		}

		public static void SetCategoryLabel(this Category category, string label)
		{
			Ensure.ArgumentNotNull(category, "category");
			// Replaces every existing label with one label holding one paragraph with one text
			// item. The new content's Category link is only set if CreateParentingStructure runs
			// afterwards.
			category.Labels = new[] { new Label<CategoryLabelContentBase> { Contents = new[] { new BasicParagraphContent { Value = new[] { new TextContent { Value = label } } } } } };
		}

		public static InterviewResult CreateParentingStructure(this InterviewResult interviewResult)
		{
			Ensure.ArgumentNotNull(interviewResult, "interviewResult");
			
			// Returns the same instance so the call can be chained; a null Screen is ignored by
			// the screen overload.
			interviewResult.Screen.CreateParentingStructure(interviewResult);
			return interviewResult;
		}

		private static void CreateParentingStructure(this Screen screen, InterviewResult parent)
		{
			// These overloads are extension methods, so they can be invoked on a null target; each
			// returns early to skip a missing node.
			if (screen == null)
			{
				return;
			}

			screen.InterviewResult = parent;
			// PreviousSegments falls back to an empty array, but ActiveSegments is enumerated
			// directly and needs to be non-null.
			foreach (var previousSegment in screen.PreviousSegments ?? new Segment[0])
			{
				previousSegment.CreateParentingStructure(screen);
			}
			foreach (var activeSegment in screen.ActiveSegments)
			{
				activeSegment.CreateParentingStructure(screen);
			}
		}

		private static void CreateParentingStructure(this Segment segment, Screen parent)
		{
			if (segment == null)
			{
				return;
			}

			// Each level first stores its parent and then descends, so the whole tree is linked
			// top-down in one pass.
			segment.Screen = parent;
			foreach (var group in segment.Groups ?? new Group[0])
			{
				group.CreateParentingStructure(segment);
			}
		}

		private static void CreateParentingStructure(this Group group, Segment parent)
		{
			if (group == null)
			{
				return;
			}

			group.Segment = parent;
			foreach (var paragraph in group.Paragraphs ?? new Paragraph[0])
			{
				paragraph.CreateParentingStructure(group);
			}
		}

		private static void CreateParentingStructure(this Paragraph paragraph, Group parent)
		{
			if (paragraph == null)
			{
				return;
			}

			paragraph.Group = parent;
			foreach (var content in paragraph.Contents ?? new ParagraphContentBase[0])
			{
				content.CreateParentingStructure(paragraph);
			}
		}

		private static void CreateParentingStructure(this ParagraphContentBase content, Paragraph parent)
		{
			if (content == null)
			{
				return;
			}

			content.Paragraph = parent;
			(content as CategoryList).CreateParentingStructure();
		}

		private static void CreateParentingStructure(this CategoryList categoryList)
		{
			if (categoryList == null)
			{
				return;
			}

			// The CategoryList gets no parent of its own here; its Paragraph was set through the
			// content step above.
			foreach (var group in categoryList.Groups ?? new CategoryGroup[0])
			{
				group.CreateParentingStructure(categoryList);
			}
		}

		private static void CreateParentingStructure(this CategoryGroup categoryGroup, CategoryList parent)
		{
			if (categoryGroup == null)
			{
				return;
			}
			
			categoryGroup.CategoryList = parent;
			foreach (var category in categoryGroup.Categories ?? new Category[0])
			{
				category.CreateParentingStructure(categoryGroup);
			}
		}

		private static void CreateParentingStructure(this Category category, CategoryGroup parent)
		{
			if (category == null)
			{
				return;
			}
			
			category.CategoryGroup = parent;
			foreach (var label in category.Labels ?? new Label<CategoryLabelContentBase>[0])
			{
				label.CreateParentingStructure(category);
			}
		}

		private static void CreateParentingStructure(this Label<CategoryLabelContentBase> label, Category parent)
		{
			if (label == null)
			{
				return;
			}

			// Labels get no back-reference themselves; only their non-null contents are linked
			// straight to the category.
			foreach (var content in (label.Contents ?? new CategoryLabelContentBase[0]).Where(content => content != null))
			{
				content.Category = parent;
			}
		}
		public static string GetAppIdForSegment(this Segment segment)
		{
			Ensure.ArgumentNotNull(segment, "segment");
			// Returns an empty string for every non-null segment.
			return string.Empty;
		}
	}
}
