using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Ends the current interview and returns the parameters updated with the outcome.
    /// </summary>
    public interface IEndInterviewFunction : IFunction<EndInterviewParameter, EndInterviewParameter>
    {
    }
}
