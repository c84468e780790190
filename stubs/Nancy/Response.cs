// Stands in for Nancy's Response: status, content type, headers and a body writer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Nancy
{
    public class Response
    {
        public Response()
        {
            StatusCode = HttpStatusCode.OK;
            ContentType = "text/html";
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Contents = stream => { };
        }

        public HttpStatusCode StatusCode { get; set; }

        public string ContentType { get; set; }

        public IDictionary<string, string> Headers { get; set; }

        public Action<Stream> Contents { get; set; }

        public static implicit operator Response(string contents)
        {
            var bytes = Encoding.UTF8.GetBytes(contents ?? string.Empty);
            return new Response { Contents = stream => stream.Write(bytes, 0, bytes.Length) };
        }
    }
}
