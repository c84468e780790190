/*
 * Serializable data holder for one interview's result: identifiers, answer data as strings, binary
 * resume data and flags, with no behaviour beyond plain get/set properties.
 */
namespace Nfield.Capi.Client.Core.ClientData
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [Serializable]
    public class InterviewResult
    {
        public int Id { get; set; }

        public string SurveyId { get; set; }

        public string InterviewId { get; set; }

        public int Reason { get; set; }

        public string ClosedAnswerData { get; set; }

        public string OpenEndedAnswerData { get; set; }

        /// <summary>
        /// The auto-property stores and returns the caller's own array, so later changes to it show
        /// through; the analysis warning about array properties is suppressed.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] ResumeData { get; set; }

        public string QuotaLevels { get; set; }

        public string InterviewerId { get; set; }

        public bool PartialSyncDone { get; set; }

        public bool IsTest { get; set; }

        public string SamplingPointId { get; set; }
    }
}
