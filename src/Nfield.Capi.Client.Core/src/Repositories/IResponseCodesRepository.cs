/*
 * Holds domain response codes without taking a domain argument: set the whole list, fetch it, or
 * get one by its integer code.
 */
using System.Collections.Generic;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IResponseCodesRepository
    {
        IEnumerable<ResponseCodeModel> FetchResponseCodesForDomain();

        void SetResponseCodesForDomain(IEnumerable<ResponseCodeModel> responseCodes);

        ResponseCodeModel GetSingleResponseCode(int code);
    }
}
