/*
 * Serializable record of raw interview data as a string, with the interviewer id and log time.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class RawInterviewResult
  {
    public string InterviewerId { get; set; }
    public DateTime LogTime { get; set; }
    [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
    public string Data { get; set; }
  }
}
