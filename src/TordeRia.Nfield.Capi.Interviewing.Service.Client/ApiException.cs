namespace TordeRia.Nfield.Capi.Interviewing.Service.Client
{
    using System;

    /// <summary>
    /// Thrown by the service clients when the server answers with a status other than 2xx.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode, string response)
            : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; private set; }

        /// <summary>
        /// The body of the failed reply, as text.
        /// </summary>
        public string Response { get; private set; }
    }
}
