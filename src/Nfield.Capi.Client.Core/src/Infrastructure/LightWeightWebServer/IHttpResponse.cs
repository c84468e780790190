/*
 * Settable status, content type, encoding and length, plus an output stream and AddHeader, for
 * writing one HTTP response.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System.IO;
    using System.Text;

    public interface IHttpResponse
    {
        void AddHeader(string header, string value);

        long ContentLength64 { get; set; }

        int StatusCode { get; set; }

        Stream OutputStream { get; }

        string ContentType { get; set; }

        Encoding ContentEncoding { get; set; }
    }
}
