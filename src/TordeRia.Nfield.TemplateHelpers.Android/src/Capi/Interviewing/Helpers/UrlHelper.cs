/*
 * Gives views an MVC-style UrlHelper over Nancy's UrlHelpers. RouteUrl builds its path by hand
 * from the route name and the public properties of routeValues, which it reads by reflection.
 * Content passes through to Nancy.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Nancy.ViewEngines.Razor;
using TordeRia;

namespace TordeRia.Nfield.Capi.Interviewing.Helpers
{
    public class UrlHelper<T> : UrlHelper
    {
        private readonly UrlHelpers<T> _urlHelpers;

        public UrlHelper(UrlHelpers<T> urlHelpers)
        {
            Ensure.ArgumentNotNull(urlHelpers, "urlHelpers");

            _urlHelpers = urlHelpers;
        }

        public override string RouteUrl(string routeName, object routeValues)
        {
            // A null or empty route name yields an empty string.
            if (String.IsNullOrEmpty(routeName))
            {
                return string.Empty;
            }

            var url = "/" + routeName + "/";

            if (routeValues == null)
            {
                return url;
            }

            string queryString = string.Empty;
            // For example, ("Interview", new { action = "Next", id = 5 }) gives
            // "/Interview/Next/?id=5". Property text is appended unencoded, in the order
            // reflection returns it.
            foreach (PropertyInfo property in routeValues.GetType().GetProperties())
            {
                // An action property becomes a path segment and is never added to the query
                // string.
                if (property.Name == "action")
                {
                    url += property.GetValue(routeValues, null) + "/";
                    continue;
                }

                queryString += string.IsNullOrEmpty(queryString) ? "?" : "&";
                queryString += property.Name + "=";

                var value = property.GetValue(routeValues, null);
                // A null value still emits its name, as "x=".
                if (value != null)
                {
                    queryString += value;
                }
            }

            return url + queryString;
        }

        public override string Content(string path)
        {
            return _urlHelpers.Content(path);
        }
    }

    public abstract class UrlHelper
    {
        [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
        public abstract string RouteUrl(string routeName, object routeValues);
        public abstract string Content(string path);
    }
}
