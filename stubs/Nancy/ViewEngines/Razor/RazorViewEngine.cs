// Stands in for Nancy's Razor view engine as far as precompiled views go: the view class named by
// a location is loaded from the location's assembly, given its model and helpers, and run; a view
// that names a layout is rendered into it.
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Nancy.ViewEngines.Razor
{
    public interface IRazorConfiguration
    {
    }

    public class DefaultRazorConfiguration : IRazorConfiguration
    {
    }

    public class RazorViewEngine
    {
        public RazorViewEngine(IRazorConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IRazorConfiguration Configuration { get; private set; }

        /// <summary>
        /// The view runs when the response's contents are written, so the view bag may still be
        /// filled between this call and that write.
        /// </summary>
        public Response RenderView(ViewLocationResult viewLocationResult, dynamic model, IRenderContext renderContext)
        {
            if (viewLocationResult == null)
            {
                throw new ArgumentNullException(nameof(viewLocationResult));
            }

            if (renderContext == null)
            {
                throw new ArgumentNullException(nameof(renderContext));
            }

            object viewModel = model;
            return new Response
            {
                ContentType = "text/html",
                Contents = stream =>
                {
                    var html = Render(viewLocationResult, viewModel, renderContext);
                    var bytes = Encoding.UTF8.GetBytes(html);
                    stream.Write(bytes, 0, bytes.Length);
                }
            };
        }

        internal string Render(ViewLocationResult viewLocationResult, object model, IRenderContext renderContext)
        {
            var view = CreateView(viewLocationResult, renderContext);
            view.Initialize(this, renderContext, model);
            var body = view.ExecuteView(null);

            var layoutName = view.Layout;
            while (!string.IsNullOrEmpty(layoutName))
            {
                var layout = CreateView(renderContext.LocateView(layoutName, model), renderContext);
                layout.Initialize(this, renderContext, model);
                body = layout.ExecuteView(body);
                layoutName = layout.Layout;
            }

            return body;
        }

        internal NancyRazorViewBase CreateView(ViewLocationResult viewLocationResult, IRenderContext renderContext)
        {
            if (viewLocationResult == null)
            {
                throw new InvalidOperationException("View not found.");
            }

            var viewType = renderContext.ViewCache.GetOrAdd(viewLocationResult, LoadViewType);
            return (NancyRazorViewBase)Activator.CreateInstance(viewType);
        }

        private static Type LoadViewType(ViewLocationResult viewLocationResult)
        {
            var assembly = Assembly.LoadFrom(Path.GetFullPath(viewLocationResult.Location));
            var viewType = assembly.GetType(viewLocationResult.Name, true);
            if (!typeof(NancyRazorViewBase).IsAssignableFrom(viewType))
            {
                throw new InvalidOperationException(viewLocationResult.Name + " is not a Razor view.");
            }

            return viewType;
        }
    }
}
