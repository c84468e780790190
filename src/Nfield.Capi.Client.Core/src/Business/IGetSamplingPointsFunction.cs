using Nfield.Capi.Client.Core.Business.Models;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Returns the sampling points of the current survey.
    /// </summary>
    public interface IGetSamplingPointsFunction : IFunction<IEnumerable<SamplingPointItem>>
    {
    }
}
