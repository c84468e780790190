// Stand-in for EmbedIO.WebApi: a module that routes requests below its base route to the
// [Route]-marked methods of its controllers, and binds [FormData] NameValueCollection parameters
// from a URL-encoded request body and string parameters from the route.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using EmbedIO.Routing;

namespace EmbedIO.WebApi
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class FormDataAttribute : Attribute
    {
    }

    public abstract class WebApiController
    {
        public IHttpContext HttpContext { get; internal set; }

        public IHttpRequest Request => HttpContext?.Request;

        public IHttpResponse Response => HttpContext?.Response;

        public RouteMatch Route => HttpContext?.Route;

        /// <summary>Runs after the context is set and before the routed method.</summary>
        protected virtual void OnBeforeHandler()
        {
        }

        internal void RunBeforeHandler() => OnBeforeHandler();
    }

    public class WebApiModule : WebModuleBase
    {
        private readonly List<(Func<WebApiController> Factory, Type Type)> _controllers = new();

        public WebApiModule(string baseRoute)
            : base(baseRoute)
        {
        }

        public override bool IsFinalHandler => true;

        public WebApiModule WithController<TController>(Func<TController> factory)
            where TController : WebApiController
        {
            _controllers.Add((() => factory(), typeof(TController)));
            return this;
        }

        public WebApiModule WithController<TController>()
            where TController : WebApiController, new() => WithController(() => new TController());

        public override async Task<bool> HandleRequestAsync(IHttpContext context)
        {
            var verb = ParseVerb(context.Request.HttpMethod);
            foreach (var (factory, type) in _controllers)
            {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    foreach (var route in method.GetCustomAttributes<RouteAttribute>())
                    {
                        if (route.Verb != HttpVerbs.Any && route.Verb != verb)
                        {
                            continue;
                        }
                        var match = RouteTemplate.MatchWhole(route.Route, context.Route.SubPath);
                        if (match == null)
                        {
                            continue;
                        }

                        var fullMatch = context.Route.Append(match);
                        ((HttpContextImpl)context).SetRoute(fullMatch);
                        var controller = factory();
                        controller.HttpContext = context;
                        controller.RunBeforeHandler();
                        var arguments = BindArguments(method, context, fullMatch);
                        object result;
                        try
                        {
                            result = method.Invoke(controller, arguments);
                        }
                        catch (TargetInvocationException ex) when (ex.InnerException != null)
                        {
                            throw ex.InnerException;
                        }
                        // The returned value is awaited but never written to the response, unlike
                        // EmbedIO, which serializes it as JSON.
                        if (result is Task task)
                        {
                            await task.ConfigureAwait(false);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        // Not reached: HandleRequestAsync does the routing itself.
        protected override Task OnRequestAsync(IHttpContext context) => Task.CompletedTask;

        private static HttpVerbs ParseVerb(string method) =>
            Enum.TryParse<HttpVerbs>(method, true, out var verb) ? verb : HttpVerbs.Any;

        private static object[] BindArguments(MethodInfo method, IHttpContext context, RouteMatch match)
        {
            return method.GetParameters().Select(parameter =>
            {
                if (parameter.GetCustomAttribute<FormDataAttribute>() != null)
                {
                    return (object)ReadFormData(context.Request);
                }
                // Only string parameters are bound from the route; others get their default or
                // null, unlike EmbedIO, which converts route values to the parameter type.
                if (parameter.ParameterType == typeof(string) && match.ContainsKey(parameter.Name))
                {
                    return match[parameter.Name];
                }
                return parameter.HasDefaultValue ? parameter.DefaultValue : null;
            }).ToArray();
        }

        private static NameValueCollection ReadFormData(IHttpRequest request)
        {
            using var reader = new StreamReader(request.InputStream, request.ContentEncoding);
            var body = reader.ReadToEnd();
            return HttpUtility.ParseQueryString(body, request.ContentEncoding);
        }
    }
}
