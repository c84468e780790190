/*
 * Serializable record of one sync attempt, giving its outcome, time, interviewer, survey, sync
 * type and app version.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class SyncHistory
  {
    public bool Successful { get; set; }
    public DateTime LastSynchronization { get; set; }
    /// <summary>
    /// TimeAgo is the minutes from LastSynchronization to UtcNow, so 90 minutes ago gives 90.0; the
    /// date's Kind is not checked, and a future time gives a negative result.
    /// </summary>
    public double TimeAgo
    {
      get { return DateTime.UtcNow.Subtract(LastSynchronization).TotalMinutes; }
    }
    public string InterviewerId { get; set; }
    public string SurveyId { get; set; }
    public SyncType SyncType { get; set; }
    public int AppVersion { get;set; }
  }
}
