/*
 * Contract for temporary data of the interview in progress: storing bytes asynchronously, reading
 * them back as InterviewTempData, checking presence and last UTC write time, deleting the current
 * interviewer's data or all of it, and reporting whether automated storing is enabled.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IInterviewWriter
    {
        Task StoreTempCapiInterviewDataAsync(byte[] interviewTempData);

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        InterviewTempData GetInterviewTempData();

        void DeleteCurrentInterviewerTempInterviewData();

        DateTime InterviewTempDataLastWriteTimeUtc { get; }

        bool IsTempCapiInterviewDataPresent();

        void DeleteAllTempCapiInterviewData();

        bool IsInterviewAutomatedStoringEnabled { get; }
    }
}
