using TordeRia.Nfield.InterviewEngine;

namespace Nfield.Capi.Client.Core.Interviewing
{
    /// <summary>
    /// This is a mutable holder, so the current interview can be replaced in the resolver through a
    /// single binding.
    /// </summary>
    public class InterviewWrapper
    {
        /// <summary>
        /// Get / set Interview
        /// </summary>
        public IInterview Interview { get; set; }
    }
}
