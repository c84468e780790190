// Stands in for Nancy's NancyModule: routes declared with Get[...] / Post[...], an after-request
// hook, the current request and view bag, and View[name, model] to render a view.
using System;
using System.Collections.Generic;
using Nancy.ViewEngines;
using Nancy.ViewEngines.Razor;

namespace Nancy
{
    public abstract class NancyModule
    {
        protected NancyModule()
        {
            Routes = new List<Route>();
            Get = new RouteBuilder("GET", this);
            Post = new RouteBuilder("POST", this);
            After = new AfterPipeline();
            View = new ViewRenderer(this);
        }

        public RouteBuilder Get { get; private set; }

        public RouteBuilder Post { get; private set; }

        public AfterPipeline After { get; set; }

        public ViewRenderer View { get; private set; }

        public NancyContext Context { get; set; }

        public Request Request => Context.Request;

        public dynamic ViewBag => Context.ViewBag;

        internal IList<Route> Routes { get; private set; }

        internal Func<IViewLocator> ViewLocator { get; set; }

        internal RazorViewEngine ViewEngine { get; set; }

        public class RouteBuilder
        {
            private readonly string _method;
            private readonly NancyModule _module;

            public RouteBuilder(string method, NancyModule module)
            {
                _method = method;
                _module = module;
            }

            public Func<dynamic, dynamic> this[string path]
            {
                set { _module.Routes.Add(new Route(_method, path, value)); }
            }
        }

        public class ViewRenderer
        {
            private readonly NancyModule _module;

            public ViewRenderer(NancyModule module)
            {
                _module = module;
            }

            /// <summary>
            /// Renders the named view with the model through the module's view locator and
            /// Razor engine, in the current request's context.
            /// </summary>
            public Response this[string viewName, object model]
            {
                get
                {
                    var renderContext = new DefaultRenderContext(_module.Context, _module.ViewLocator());
                    var location = renderContext.LocateView(viewName, model);
                    return _module.ViewEngine.RenderView(location, model, renderContext);
                }
            }
        }
    }

    public class AfterPipeline
    {
        private readonly List<Action<NancyContext>> _items = new List<Action<NancyContext>>();

        public static AfterPipeline operator +(AfterPipeline pipeline, Action<NancyContext> item)
        {
            pipeline._items.Add(item);
            return pipeline;
        }

        internal void Invoke(NancyContext context)
        {
            foreach (var item in _items)
            {
                item(context);
            }
        }
    }

    /// <summary>
    /// One declared route: the method, the path pattern with {name} segments, and its action.
    /// </summary>
    internal class Route
    {
        private readonly string[] _segments;

        public Route(string method, string path, Func<dynamic, dynamic> action)
        {
            Method = method;
            Action = action;
            _segments = Split(path);
        }

        public string Method { get; private set; }

        public Func<dynamic, dynamic> Action { get; private set; }

        /// <summary>
        /// The number of literal segments, so a literal match wins over a parameter match.
        /// </summary>
        public int Specificity
        {
            get
            {
                var count = 0;
                foreach (var segment in _segments)
                {
                    if (!IsParameter(segment))
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        public DynamicDictionary Match(string method, string path)
        {
            if (!string.Equals(method, Method, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var parts = Split(path);
            if (parts.Length != _segments.Length)
            {
                return null;
            }

            var parameters = new DynamicDictionary();
            for (var i = 0; i < parts.Length; i++)
            {
                if (IsParameter(_segments[i]))
                {
                    parameters.Add(_segments[i].Substring(1, _segments[i].Length - 2), parts[i]);
                }
                else if (!string.Equals(_segments[i], parts[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            return parameters;
        }

        private static bool IsParameter(string segment)
        {
            return segment.Length > 2 && segment[0] == '{' && segment[segment.Length - 1] == '}';
        }

        private static string[] Split(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
