using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Returns one survey of the current domain by its id, or null when it is not stored.
    /// </summary>
    public interface IGetSurveyFunction : IFunction<string, SurveyItem>
    {
    }
}
