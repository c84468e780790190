// Stands in for Nancy's engine: turns a request into a context with a response by running the
// matching module route, the module's after hooks and, on a failure, the error pipeline.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Nancy.Bootstrapper;
using Nancy.ViewEngines;
using Nancy.ViewEngines.Razor;

namespace Nancy
{
    public interface INancyEngine
    {
        NancyContext HandleRequest(Request request);
    }

    internal class NancyEngine : INancyEngine
    {
        private readonly Func<IEnumerable<NancyModule>> _modules;
        private readonly Func<IViewLocator> _viewLocator;
        private readonly Pipelines _pipelines;
        private readonly RazorViewEngine _viewEngine = new RazorViewEngine(new DefaultRazorConfiguration());

        public NancyEngine(Func<IEnumerable<NancyModule>> modules, Func<IViewLocator> viewLocator, Pipelines pipelines)
        {
            _modules = modules;
            _viewLocator = viewLocator;
            _pipelines = pipelines;
        }

        public NancyContext HandleRequest(Request request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var context = new NancyContext { Request = request };
            try
            {
                var match = _modules()
                    .SelectMany(module => module.Routes.Select(route => new { module, route, parameters = route.Match(request.Method, request.Url.Path) }))
                    .Where(candidate => candidate.parameters != null)
                    .OrderByDescending(candidate => candidate.route.Specificity)
                    .FirstOrDefault();

                if (match == null)
                {
                    context.Response = new Response { StatusCode = HttpStatusCode.NotFound };
                    return context;
                }

                match.module.Context = context;
                match.module.ViewLocator = _viewLocator;
                match.module.ViewEngine = _viewEngine;
                object result = match.route.Action(match.parameters);
                context.Response = result as Response ?? (Response)(result as string ?? Convert.ToString(result, System.Globalization.CultureInfo.InvariantCulture));
                match.module.After.Invoke(context);
            }
            catch (Exception exception)
            {
                context.Response = _pipelines.OnError.Invoke(context, exception) as Response
                                   ?? new Response { StatusCode = HttpStatusCode.InternalServerError };
            }

            return context;
        }
    }
}
