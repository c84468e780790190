/*
 * Serializable record of one contact attempt at an address, tied to its survey, sampling point and
 * interviewer, with start and end times for the contact and the interview, a response code and a
 * final flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class Contact
  {
    public string AddressId { get; set; }
    public string SamplingPointId { get; set; }
    public string SurveyId { get; set; }
    public string ContactId { get; set; }
    public string InterviewerId { get; set; }
    /// <summary>
    /// StartContactDate is the only non-nullable stage date; each stage also has a Local string
    /// form stored apart from the DateTime.
    /// </summary>
    public DateTime StartContactDate { get; set; }
    public string LocalStartContactDate { get; set; }

    /// <summary>
    /// The start location is kept as a free-form JSON object, so its shape is not checked here.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
    public JObject StartContactLocation { get; set; }

    public DateTime? StartInterviewDate { get; set; }
    public string LocalStartInterviewDate { get; set; }

    public DateTime? EndInterviewDate { get; set; }

    public string LocalEndInterviewDate { get; set; }
    public DateTime? EndContactDate { get; set; }
    public string LocalEndContactDate { get; set; }
    public int? ResponseCode { get; set; }
    public bool IsFinal { get; set; }
  }
}
