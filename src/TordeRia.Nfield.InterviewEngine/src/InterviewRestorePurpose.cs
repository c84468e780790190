/*
 * Why a restore runs, as passed to IInterview.RestoreAsync; Unknown is zero.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public enum InterviewRestorePurpose
    {
        Unknown,

        WriteInterviewData,

        ContinueInterview
    }
}
