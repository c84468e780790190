/*
 * Serializable record of a sampling point in a survey, with its fieldwork office, interviewer, an
 * image described by size, name and MD5, a quota tree and interview counts.
 */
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
    public long ImageSize { get; set; }
    public String ImageName { get; set; }
    public String ImageMD5 { get; set; }
    /// <summary>
    /// Quota holds the root QuotaLevel, whose Attributes and nested Levels make up the quota tree
    /// for this point.
    /// </summary>
    public QuotaLevel Quota { get; set; }
      public int AssignedInterviewerCount { get; set; }
      public int SuccessfulCount { get; set; }
      public int UnsuccessfulCount { get; set; }
      public int TestInterviews { get; set; }
      public int DroppedOutInterviews { get; set; }
  }
}
