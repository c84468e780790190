/*
 * Turns one cross-app-domain HTTP request into its response.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface ICrossAppDomainRequestProcessor
    {
        CrossAppDomainHttpResponse ProcessRequest( CrossAppDomainHttpRequest request );
    }
}
