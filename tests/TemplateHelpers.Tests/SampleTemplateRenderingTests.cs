using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Nancy;
using Nancy.ViewEngines;
using Nancy.ViewEngines.Razor;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Capi.Interviewing.Helpers;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using TordeRia.Nfield.Interviewing.Extensions;
using Xunit;

namespace TemplateHelpers.Tests
{
    public class SampleTemplateRenderingTests
    {
        [Fact]
        public void ScreenRendersAsFormThatPostsAnswersStateAndButtons()
        {
            // Bindings added below last only until this scope is disposed.
            using (DependencyResolver.Initialize())
            {
                // The stub returns each file name unchanged, so no template content or script
                // files are needed.
                DependencyResolverProvider.Current.AddBindings(new InstanceBinder<ITemplateRelatedFiles>(new NoTemplateFiles()));
                var templateDll = typeof(SampleTemplate.Views.Interview.Screen).Assembly.Location;
                var location = new ViewLocationResult(templateDll, typeof(SampleTemplate.Views.Interview.Screen).FullName, "cshtml", () => new StringReader(""));
                // The screen is taken from the result after CreateParentingStructure, not from the
                // object CreateScreen returns.
                var result = new InterviewResult { SurveyId = "s1", InterviewId = "i1", Screen = CreateScreen() }.CreateParentingStructure();

                var response = new RazorViewEngine(new DefaultRazorConfiguration()).RenderView(location, result.Screen, new RenderContext());
                var html = Render(response);

                Assert.Contains("<form action=\"\" method=\"post\">", html);
                Assert.Contains("<input type=\"hidden\" name=\"screenId\" value=\"screen-1\" />", html);
                Assert.Contains("<input type=\"hidden\" name=\"historyOrder\" value=\"3\" />", html);
                // The answer "Ann & Bob" must come out HTML-encoded.
                Assert.Contains("<input type=\"text\" name=\"answer-q1-open\" value=\"Ann &amp; Bob\"", html);
                Assert.Contains("<input type=\"radio\" name=\"answer-q2\" value=\"q2-1\" checked=checked />", html);
                Assert.Contains("<p class=\"error\">Please answer</p>", html);
                Assert.Contains("<button type=\"submit\" name=\"button-next\">Next</button>", html);
                // The ending is compared exactly, so the output must use "\n" line endings and end
                // with a trailing newline.
                Assert.EndsWith("</form>\n</body>\n</html>\n", html);
            }
        }

        private static Screen CreateScreen()
        {
            var open = new Open
            {
                ParagraphContentId = "q1-open",
                Constraints = new[] { new Constraint { Name = "InputType", Value = "Alpha" }, new Constraint { Name = "inputLength", Value = "20" } },
                RenderingOptions = new KeyValuePair<string, string>[0],
                Labels = new[] { new Label<BasicParagraphContent> { Contents = new[] { Text("Name?") } } },
                Answer = new Answer { AnswerId = "q1-open", Value = "Ann & Bob" },
            };
            // One exclusive constraint array is shared by both categories.
            var exclusive = new[] { new Constraint { Name = "exclusive", Value = "True" } };
            var list = new CategoryList
            {
                ParagraphContentId = "q2",
                Constraints = new Constraint[0],
                RenderingOptions = new KeyValuePair<string, string>[0],
                Groups = new[]
                {
                    new CategoryGroup
                    {
                        Categories = new[]
                        {
                            new Category { CategoryId = "q2-1", Constraints = exclusive, Labels = CategoryLabel("Yes"), Answer = new Answer { AnswerId = "q2-1", Value = "q2-1" } },
                            new Category { CategoryId = "q2-2", Constraints = exclusive, Labels = CategoryLabel("No") },
                        }
                    }
                },
            };
            var segment = new Segment
            {
                SegmentId = "q1",
                IsActive = true,
                ValidationError = ValidationErrorCodes.AnswerRequired,
                ValidationErrorText = "Please answer",
                RenderingOptions = new KeyValuePair<string, string>[0],
                Groups = new[] { new Group { Paragraphs = new[] { new Paragraph { Contents = new ParagraphContentBase[] { Text("Your details"), open, list } } } } },
            };

            return new Screen
            {
                ScreenId = "screen-1",
                HistoryOrder = 3,
                ActiveSegments = new[] { segment },
                Buttons = new[] { new Button { Name = "next", Text = "Next" } },
            };
        }

        private static BasicParagraphContent Text(string value)
        {
            return new BasicParagraphContent { Value = new[] { new TextContent { Value = value } } };
        }

        private static Label<CategoryLabelContentBase>[] CategoryLabel(string value)
        {
            return new[] { new Label<CategoryLabelContentBase> { Contents = new CategoryLabelContentBase[] { Text(value) } } };
        }

        private static string Render(Response response)
        {
            using (var stream = new MemoryStream())
            {
                response.Contents(stream);
                // The response writes bytes to the stream, which are decoded as UTF-8.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// A render context where every view lookup returns null and nothing is cached.
        /// </summary>
        private class RenderContext : IRenderContext
        {
            public NancyContext Context { get; } = new NancyContext();

            public IViewCache ViewCache { get; } = new NoViewCache();

            public ViewLocationResult LocateView(string viewName, dynamic model) => null;

            private class NoViewCache : IViewCache
            {
                /// <summary>
                /// Nothing is stored, so the factory runs on every call.
                /// </summary>
                public TCompiledView GetOrAdd<TCompiledView>(ViewLocationResult viewLocationResult, Func<ViewLocationResult, TCompiledView> valueFactory) => valueFactory(viewLocationResult);
            }
        }

        private class NoTemplateFiles : ITemplateRelatedFiles
        {
            public string Content(string fileName) => fileName;

            public string Script(string fileName) => fileName;
        }
    }
}
