/*
 * Supplies two HttpClient instances: one for the API and one for the internal server.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System.Net.Http;

    public interface IHttpClientSession
    {
        HttpClient HttpClientForApi { get; }
        HttpClient HttpClientForInternalSever { get; }
    }
}
