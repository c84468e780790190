/*
 * Mutable holder for one interview, registered and resolved by the interview runner.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using TordeRia.Nfield.InterviewEngine;

    public class InterviewWrapper
    {
        public IInterview Interview { get; set; }
    }
}
