/*
 * Contract for reading and replacing a domain's response codes; neither member takes a domain id.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IResponseCodesRepository
    {
        IEnumerable<ResponseCode> FetchResponseCodesForDomain();

        void SetResponseCodesForDomain(IEnumerable<ResponseCode> responseCodes);
    }
}
