/*
 * Serializable description of a sampling point in a survey: its names, fieldwork office and
 * interviewer, a quota tree rooted at one level, and custom data items. It also holds an image
 * given by name, MD5 and size, and counts of assigned interviewers and of successful,
 * unsuccessful, test and dropped-out interviews.
 */
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using System;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class SamplingPoint
    {
        public string SurveyId { get; set; }
        public string SamplingPointId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string FieldworkOfficeId { get; set; }
        public string FieldworkOfficeName { get; set; }
        public string InterviewerId { get; set; }
        public QuotaLevel Quota { get; set; }
        public System.Collections.Generic.IEnumerable<SamplingPointCustomData> CustomDataItems { get; set; }
        public string ImageName { get; set; }
        public string ImageMD5 { get; set; }
        public long ImageSize { get; set; }
        public int AssignedInterviewerCount { get; set; }
        public int SuccessfulCount { get; set; }
        public int UnsuccessfulCount { get; set; }
        public int TestInterviews { get; set; }
        public int DroppedOutInterviews { get; set; }
    }
}
