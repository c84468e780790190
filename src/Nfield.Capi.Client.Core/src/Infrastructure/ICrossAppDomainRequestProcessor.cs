/*
 * Processes one cross-app-domain HTTP request and returns its response.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface ICrossAppDomainRequestProcessor
    {
        CrossAppDomainHttpResponse ProcessRequest(CrossAppDomainHttpRequest request);
    }
}
