namespace TordeRia.Nfield.Capi.Interviewing.Service.Client
{
    using System;
    using System.IO;
    using System.Net.Http;

    /// <summary>
    /// A server reply read as a stream. Disposing it closes the stream and the reply.
    /// </summary>
    public class FileResponse : IDisposable
    {
        private readonly HttpResponseMessage _response;

        public FileResponse(int statusCode, Stream stream, HttpResponseMessage response)
        {
            StatusCode = statusCode;
            Stream = stream;
            _response = response;
        }

        public int StatusCode { get; private set; }

        public Stream Stream { get; private set; }

        public void Dispose()
        {
            Stream?.Dispose();
            _response?.Dispose();
        }
    }
}
