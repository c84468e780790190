// Stand-in for EmbedIO.Routing: route templates such as "/Interview/{surveyId}/{interviewId}",
// matched segment by segment ("{name}" takes one segment), the route attribute of Web API
// controllers and the match (parameters, path) handed to a handler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EmbedIO
{
    public enum HttpVerbs
    {
        Any,
        Delete,
        Get,
        Head,
        Options,
        Patch,
        Post,
        Put,
    }
}

namespace EmbedIO.Routing
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class RouteAttribute : Attribute
    {
        public RouteAttribute(HttpVerbs verb, string route)
        {
            Verb = verb;
            Route = route;
        }

        public HttpVerbs Verb { get; }
        public string Route { get; }
    }

    public sealed class RouteMatch : IReadOnlyDictionary<string, string>
    {
        private readonly List<KeyValuePair<string, string>> _parameters;

        internal RouteMatch(string path, string subPath, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            Path = path;
            SubPath = subPath;
            _parameters = parameters.ToList();
        }

        internal static RouteMatch None(string path) => new RouteMatch(path, path, Enumerable.Empty<KeyValuePair<string, string>>());

        /// <summary>The requested URL path.</summary>
        public string Path { get; }

        /// <summary>What is left of the path after the matched template, "/" when nothing is.</summary>
        public string SubPath { get; }

        public IReadOnlyList<string> Names => _parameters.Select(p => p.Key).ToList();

        public IReadOnlyList<string> Values => _parameters.Select(p => p.Value).ToList();

        public string this[string key] => _parameters.First(p => p.Key == key).Value;

        public IEnumerable<string> Keys => Names;

        IEnumerable<string> IReadOnlyDictionary<string, string>.Values => Values;

        public int Count => _parameters.Count;

        public bool ContainsKey(string key) => _parameters.Any(p => p.Key == key);

        public bool TryGetValue(string key, out string value)
        {
            var found = _parameters.FirstOrDefault(p => p.Key == key);
            value = found.Value;
            return found.Key != null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _parameters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal RouteMatch Append(RouteMatch inner) =>
            new RouteMatch(Path, inner.SubPath, _parameters.Concat(inner._parameters));
    }

    internal static class RouteTemplate
    {
        private static string[] Split(string path) =>
            (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);

        /// <summary>Matches the template against the start of the path; null when it does not.</summary>
        public static RouteMatch MatchPrefix(string template, string path) => Match(template, path, false);

        /// <summary>Matches the template against the whole path; null when it does not.</summary>
        public static RouteMatch MatchWhole(string template, string path) => Match(template, path, true);

        private static RouteMatch Match(string template, string path, bool whole)
        {
            var templateSegments = Split(template);
            var pathSegments = Split(path);
            if (pathSegments.Length < templateSegments.Length || (whole && pathSegments.Length != templateSegments.Length))
            {
                return null;
            }

            var parameters = new List<KeyValuePair<string, string>>();
            for (var i = 0; i < templateSegments.Length; i++)
            {
                var segment = templateSegments[i];
                if (segment.StartsWith("{", StringComparison.Ordinal) && segment.EndsWith("}", StringComparison.Ordinal))
                {
                    parameters.Add(new KeyValuePair<string, string>(segment.Substring(1, segment.Length - 2), pathSegments[i]));
                }
                else if (!string.Equals(segment, pathSegments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            var subPath = "/" + string.Join("/", pathSegments.Skip(templateSegments.Length));
            return new RouteMatch(path, subPath, parameters);
        }
    }
}
