/*
 * Parses a URL-encoded form body into a NameValueCollection. It rewinds the stream first, so it
 * works even after other readers have moved the position.
 */
using System.Collections.Specialized;
using System.IO;
using Nancy.Helpers;
using TordeRia;

namespace Nfield.Capi.Client.Core
{
    public static class RequestHelper
    {
        public static NameValueCollection CreateFormData(Stream body)
        {
            TordeRia.Ensure.ArgumentNotNull(body, nameof(body));

            body.Position = 0;
            // Disposing the reader also disposes body, so callers cannot read the stream again
            // afterwards.
            using (var reader = new System.IO.StreamReader(body))
            {
                var formData = new NameValueCollection();
                var content = reader.ReadToEnd();
                // Example: "a=1&b=x%20y&&" yields a="1" and b="x y". Empty pieces from doubled or
                // trailing ampersands are dropped, keys are left undecoded, and anything after a
                // second '=' is ignored.
                string[] pairs = content.Split(new string[] { "&" }, System.StringSplitOptions.RemoveEmptyEntries);

                foreach (var pair in pairs)
                {
                    var pairParts = pair.Split(new string[] { "=" }, System.StringSplitOptions.None);
                    formData.Add(pairParts[0], HttpUtility.UrlDecode(pairParts[1]));
                }

                return formData;
            }
        }
    }
}
