/*
 * Serializable survey record for an interviewer, with work package details, quick-code and
 * instructions-PDF MD5s and access URLs, a last-sync flag, settings, translations and interview
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TordeRia;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class Survey
  {
    /// <summary>
    /// Settings and Translations start as empty lists, so a survey that has just been built can be
    /// enumerated before any data is loaded.
    /// </summary>
    public Survey()
    {
      Settings = new List<SurveySetting>();
      Translations = new List<SurveyTranslations>();
    }
    public string SurveyId { get; set; }
    public string InterviewerId { get; set; }
    public string SurveyName { get; set; }
    public string WorkPackage { get; set; }
    public string WorkPackageDescription { get; set; }

    public string QuickCodeMD5 { get; set; }
    public bool IsLastSyncSuccessful { get; set; }
    [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
    public string QuickCodeAccessUrl { get; set; }

    public string InstructionsPdfMd5 { get; set; }
    [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
    public string InstructionsPdfAccessUrl { get; set; }

    public IEnumerable<SurveySetting> Settings { get; set; }
    public IEnumerable<SurveyTranslations> Translations { get; set; }
    public int SuccessfulCount { get; set; }
    public int UnsuccessfulCount { get; set; }
    public int TestInterviews { get; set; }
    public int DroppedOutInterviews { get; set; }
  }

}
