using Nfield.Capi.Client.Core.Business.Models;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Returns the surveys of the current domain.
    /// </summary>
    public interface IGetSurveysFunction : IFunction<IEnumerable<SurveyItem>>
    {
    }
}
