// Stands in for Nancy's Razor view helpers: raw output, partial views, and content paths.
using System;

namespace Nancy.ViewEngines.Razor
{
    public class HtmlHelpers<TModel>
    {
        public HtmlHelpers(RazorViewEngine engine, IRenderContext renderContext, TModel model)
        {
            Engine = engine;
            RenderContext = renderContext;
            Model = model;
        }

        public RazorViewEngine Engine { get; private set; }

        public IRenderContext RenderContext { get; private set; }

        public TModel Model { get; private set; }

        public IHtmlString Raw(string text)
        {
            return new NonEncodedHtmlString(text);
        }

        /// <summary>
        /// Finds the named view through the render context and renders it with the given model;
        /// a view that cannot be found throws.
        /// </summary>
        public IHtmlString Partial(string viewName, object model)
        {
            var location = RenderContext.LocateView(viewName, model);
            if (location == null)
            {
                throw new InvalidOperationException("Partial view not found: " + viewName);
            }

            return new NonEncodedHtmlString(Engine.Render(location, model, RenderContext));
        }
    }

    public class UrlHelpers<TModel>
    {
        public UrlHelpers(RazorViewEngine engine, IRenderContext renderContext)
        {
            Engine = engine;
            RenderContext = renderContext;
        }

        public RazorViewEngine Engine { get; private set; }

        public IRenderContext RenderContext { get; private set; }

        /// <summary>
        /// "~/x" is rooted at the site, "/x"; other paths are returned as given.
        /// </summary>
        public string Content(string path)
        {
            return path != null && path.StartsWith("~/", StringComparison.Ordinal) ? path.Substring(1) : path;
        }
    }
}
