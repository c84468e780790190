/*
 * Read-only identity of a running interview, passed to the metrics, list and quota services.
 * DiagnosticsId is its only settable member.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine
{
    public interface IInterviewContext
    {
        string DomainId { get; }

        string SurveyId { get; }

        string Etag { get; }

        string QuotaVersion { get; }

        string InterviewId { get; }

        string LastRuntimeId { get; }

        string DiagnosticsId { get; set; }

        SurveyLinkType InterviewType { get; }

        bool IsResuming { get; }

        string RespondentKey { get; }
    }
}
