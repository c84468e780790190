// Stands in for Nancy's RedirectResponse: a 303 to the given location.
using System.Net;

namespace Nancy.Responses
{
    public class RedirectResponse : Response
    {
        public RedirectResponse(string location)
        {
            StatusCode = HttpStatusCode.SeeOther;
            Headers["Location"] = location;
        }
    }
}
