// Stands in for Nancy's request context: the request, the response made for it and the view bag.
using System;

namespace Nancy
{
    public class NancyContext : IDisposable
    {
        public NancyContext()
        {
            ViewBag = new DynamicDictionary();
        }

        public Request Request { get; set; }

        public Response Response { get; set; }

        public dynamic ViewBag { get; private set; }

        public void Dispose()
        {
            Request?.Dispose();
        }
    }
}
