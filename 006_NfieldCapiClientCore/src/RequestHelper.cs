/*
 * Parses a URL-encoded form body into name/value pairs.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using Nancy;
using Nancy.ErrorHandling;
using Nancy.Helpers;
using Nancy.Responses;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core
{
    public static class RequestHelper
    {
        public static NameValueCollection CreateFormData(Stream body)
        {
            Ensure.ArgumentNotNull(body, "body");
            // Rewinds first, because the stream may already have been read by earlier code.
            body.Position = 0;
            var bodyAsString = new StreamReader(body).ReadToEnd();
            var parsedFormValues = new NameValueCollection();
            foreach (var keyValuePair in bodyAsString.Split(new[] { "&" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = keyValuePair.Split(new[] { "=" }, StringSplitOptions.None);
                // Only values are URL-decoded: "a=1&b=x%20y" gives a→"1" and b→"x y". Repeated
                // names are appended, not replaced.
                parsedFormValues.Add(parts[0], HttpUtility.UrlDecode(parts[1]));
            }
            return parsedFormValues;
        }
    }
}
