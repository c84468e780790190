using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>Whether the interview is being replayed from resume data, and whether it just was.</summary>
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class InterviewResumeState : ExecutionContextExtensionBase<IInterviewResumeState>, IInterviewResumeState
    {
        public bool IsResuming { get; set; }

        public bool IsResumed { get; set; }
    }
}
