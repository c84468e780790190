using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Discards the data of the interview that is in progress.
    /// </summary>
    public interface IDiscardOngoingInterviewDataFunction : IFunction<InterviewTempData, bool>
    {
    }
}
