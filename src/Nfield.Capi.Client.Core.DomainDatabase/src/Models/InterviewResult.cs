/*
 * Entity for one interview's stored outcome: closed and open answers, resume state, quota levels,
 * paradata, audit log, and the original sample and quota. Most payload fields have a byte-array
 * signature field beside them, while the ids and flags have no signature of their own.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    using System;
    
    public class InterviewResult
    {
        public string InterviewId { get; set; }
        public string DomainId { get; set; }
        public string SurveyId { get; set; }
        public Nullable<long> Reason { get; set; }
        public string ClosedAnswerData { get; set; }
        public string OpenEndedAnswerData { get; set; }
        /// <summary>
        /// Binary, unlike the other payloads, which are strings; it has its own signature field as
        /// well.
        /// </summary>
        public byte[] ResumeData { get; set; }
        public string QuotaLevels { get; set; }
        public string InterviewerId { get; set; }
        public bool PartialSyncDone { get; set; }
        public bool IsTest { get; set; }
        public bool IsModified { get; set; }
        public string SamplingPointId { get; set; }
        public string AddressId { get; set; }
        public bool IsIntermediate { get; set; }
        public Nullable<System.DateTime> LastContactDate { get; set; }
        public Nullable<long> SurveyEtag { get; set; }
        public string ParaData { get; set; }
        /// <summary>
        /// No single field pairs with this signature; its name ties it to the interview's metadata
        /// as a whole rather than to one data column.
        /// </summary>
        public byte[] InterviewMetadataSignature { get; set; }
        public byte[] ClosedAnswerDataSignature { get; set; }
        public byte[] OpenEndedAnswerDataSignature { get; set; }
        public byte[] ParaDataSignature { get; set; }
        public byte[] ResumeDataSignature { get; set; }
        public string AuditLog { get; set; }
        public byte[] AuditLogSignature { get; set; }
        public string OriginalSample { get; set; }
        public byte[] OriginalSampleSignature { get; set; }
        public string OriginalQuota { get; set; }
        public byte[] OriginalQuotaSignature { get; set; }
    }
}
