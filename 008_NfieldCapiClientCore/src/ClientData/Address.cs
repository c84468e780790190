/*
 * Serializable record of one address in a survey's sampling point, with the date it was added, an
 * optional appointment window, the last contact date and its name/value sample data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TordeRia;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class Address
  {
      public string SurveyId { get; set; }
      public string SamplingPointId { get; set; }
      public string AddressId { get; set; }
      public string Details { get; set; }
      public DateTime AddedDate { get; set; }
      /// <summary>
      /// Appointment start and end are nullable DateTime values, each with a separate Local string
      /// beside it, and nothing here keeps the two in step.
      /// </summary>
      public DateTime? AppointmentDate { get; set; }
      public string LocalAppointmentDate {get;set;}
      public DateTime? AppointmentEndDate { get; set; }
      public string LocalAppointmentEndDate { get; set; }
      public DateTime? LastContactDate { get; set; }
      public IEnumerable<AddressSampleData> SampleData { get; set; }
  }
}
