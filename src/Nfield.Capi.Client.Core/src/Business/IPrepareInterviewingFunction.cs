using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Prepares an interview for the given start context and interviewer.
    /// </summary>
    public interface IPrepareInterviewingFunction : IFunctionAsync<IInterviewStartContext, string, bool>
    {
    }
}
