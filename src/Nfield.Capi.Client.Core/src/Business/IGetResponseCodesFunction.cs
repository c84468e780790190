using System.Collections.Generic;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Returns the response codes of the current survey.
    /// </summary>
    public interface IGetResponseCodesFunction : IFunction<IEnumerable<SurveyResponseCodeModel>>
    {
    }
}
