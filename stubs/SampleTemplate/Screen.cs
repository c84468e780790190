// Stands in for a precompiled page template view ("views/Interview/Screen"): written the way the
// Razor generator writes a view class, it renders a Screen as an HTML form that posts the answers,
// the screen id and history order, and the pressed button back to the interview.
using System.Linq;
using TordeRia.Nfield.Capi.Interviewing.Helpers;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using TordeRia.Nfield.Interviewing.Extensions;

namespace SampleTemplate.Views.Interview
{
    public class Screen : NancyInterviewWebViewPage<TordeRia.Nfield.Interviewing.Contracts.Data.Screen>
    {
        public override void Execute()
        {
            WriteLiteral("<!DOCTYPE html>\n<html");
            if (!string.IsNullOrEmpty(Model.TextDirection))
            {
                WriteLiteral(" dir=\"");
                Write(Model.TextDirection.ToLowerInvariant());
                WriteLiteral("\"");
            }

            WriteLiteral(">\n<head><meta charset=\"utf-8\" /><title>Interview</title></head>\n<body>\n");
            using (Html.BeginInterviewForm())
            {
                foreach (var segment in Model.ActiveSegments ?? Enumerable.Empty<Segment>())
                {
                    WriteSegment(segment);
                }

                WriteLiteral("<div class=\"buttons\">\n");
                foreach (var button in Model.Buttons ?? Enumerable.Empty<Button>())
                {
                    WriteLiteral("<button type=\"submit\" name=\"button-");
                    Write(button.Name);
                    WriteLiteral("\">");
                    Write(button.Text);
                    WriteLiteral("</button>\n");
                }

                WriteLiteral("</div>\n");
            }

            WriteLiteral("\n</body>\n</html>\n");
        }

        private void WriteSegment(Segment segment)
        {
            WriteLiteral("<div class=\"segment");
            Write(segment.ErrorVisibility());
            WriteLiteral("\"");
            Write(segment.SegmentId.AsHtmlId(Html, "segment-"));
            WriteLiteral(">\n");
            if (segment.ValidationError != ValidationErrorCodes.None)
            {
                WriteLiteral("<p class=\"error\">");
                Write(segment.ValidationErrorText);
                WriteLiteral("</p>\n");
            }

            var contents = (segment.Groups ?? Enumerable.Empty<Group>())
                .SelectMany(group => group.Paragraphs ?? Enumerable.Empty<Paragraph>())
                .SelectMany(paragraph => paragraph.Contents ?? Enumerable.Empty<ParagraphContentBase>());
            foreach (var content in contents)
            {
                if (content is Open open)
                {
                    WriteOpen(open);
                }
                else if (content is CategoryList list)
                {
                    WriteCategoryList(list);
                }
                else if (content is BasicParagraphContent text)
                {
                    WriteLiteral("<p>");
                    WriteText(text);
                    WriteLiteral("</p>\n");
                }
            }

            WriteLiteral("</div>\n");
        }

        private void WriteOpen(Open open)
        {
            var inputType = open.Constraints.GetConstraintValue("InputType") == "number" ? "number" : "text";
            WriteLiteral("<label>");
            WriteLabels(open.Labels);
            WriteLiteral("<input type=\"");
            Write(inputType);
            WriteLiteral("\" name=\"");
            Write(open.NameForInput());
            WriteLiteral("\" value=\"");
            Write(open.Answer?.Value);
            WriteLiteral("\" ");
            Write(open.AddDataAttributes(Html));
            WriteLiteral(" /></label>\n");
        }

        private void WriteCategoryList(CategoryList list)
        {
            WriteLiteral("<fieldset");
            Write(list.AddDataAttributes(Html));
            WriteLiteral(">\n");
            foreach (var category in (list.Groups ?? Enumerable.Empty<CategoryGroup>()).SelectMany(group => group.Categories ?? Enumerable.Empty<Category>()))
            {
                WriteLiteral("<label><input type=\"");
                Write(category.RenderInputType());
                WriteLiteral("\" name=\"");
                Write(category.NameForInput());
                WriteLiteral("\" value=\"");
                // The engine takes a category answer whose value is its (lower-case) answer id.
                Write(category.CategoryId.ToLowerInvariant());
                WriteLiteral("\"");
                Write(category.RenderCheckedAttribute());
                WriteLiteral(" /> ");
                foreach (var label in category.Labels ?? Enumerable.Empty<Label<CategoryLabelContentBase>>())
                {
                    foreach (var text in (label.Contents ?? Enumerable.Empty<CategoryLabelContentBase>()).OfType<BasicParagraphContent>())
                    {
                        WriteText(text);
                    }
                }

                WriteLiteral("</label>\n");
            }

            WriteLiteral("</fieldset>\n");
        }

        private void WriteLabels(System.Collections.Generic.IEnumerable<Label<BasicParagraphContent>> labels)
        {
            foreach (var label in labels ?? Enumerable.Empty<Label<BasicParagraphContent>>())
            {
                foreach (var text in label.Contents ?? Enumerable.Empty<BasicParagraphContent>())
                {
                    WriteText(text);
                    WriteLiteral(" ");
                }
            }
        }

        private void WriteText(BasicParagraphContent content)
        {
            foreach (var value in (content.Value ?? Enumerable.Empty<BasicParagraphContentValueBase>()).OfType<TextContent>())
            {
                Write(value.Value);
            }
        }
    }
}
