using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Saves the location context of the current interview.
    /// </summary>
    public interface ISaveInterviewLocationContextFunction : IFunction<InterviewLocationContext, bool>
    {
    }
}
