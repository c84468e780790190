using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Returns the location context of the current interview.
    /// </summary>
    public interface IGetInterviewLocationContextFunction : IFunction<InterviewLocationContext>
    {
    }
}
