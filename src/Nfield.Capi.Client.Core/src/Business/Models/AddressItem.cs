/*
 * Builds a display entry for an address from either an appointment view model or an address view
 * model, and the two constructors fill different subsets of fields. Ids, details and appointment
 * dates are fixed at construction. Contacts, response code, start/resume and quota flags have
 * internal setters, so code in this assembly can change them later.
 */
using System;
using System.Collections.Generic;
using Nfield.Capi.Client.Core.Model;
using TordeRia;

namespace Nfield.Capi.Client.Core.Business.Models
{
    public class AddressItem
    {
        public IEnumerable<ContactViewModel> Contacts { get; internal set; }
        public string AddressId { get; }
        public string SamplingPointId { get; }
        public string SurveyId { get; }
        public string Details { get;  }
        public DateTime? AppointmentDate { get; }
        public DateTime? AppointmentEndDate { get; }
        public string SurveyName { get; }
        public string SamplingPointName { get; }
        public string LastResponseCodeDescription { get; internal set; }
        public bool CanStartOrResume { get; internal set; }
        public bool UseQuota { get; internal set; }
        public bool IsResume { get; internal set; }

        /// <summary>
        /// From an appointment, start/resume is always allowed, quota is off, and the survey and
        /// sampling point names are copied; the response code, IsResume and Contacts stay null or
        /// false.
        /// </summary>
        public AddressItem(AppointmentViewModel appointment)
        {
            Ensure.ArgumentNotNull(appointment, "appointment");

            AddressId = appointment.AddressId;
            SamplingPointId = appointment.SamplingPointId;
            SurveyId = appointment.SurveyId;
            Details = appointment.Details;
            AppointmentDate = appointment.AppointmentDate;
            AppointmentEndDate = appointment.AppointmentEndDate;
            CanStartOrResume = true;
            UseQuota = false;
            SurveyName = appointment.SurveyName;
            SamplingPointName = appointment.SamplingPointName;
        }

        /// <summary>
        /// From an address, start/resume follows IsInterviewingAllowed and quota comes from the
        /// caller, but SurveyName and SamplingPointName stay null and Contacts is never set.
        /// </summary>
        public AddressItem(AddressViewModel address, bool useQuota)
        {
            Ensure.ArgumentNotNull(address, "address");

            AddressId = address.AddressId;
            SamplingPointId = address.SamplingPointId;
            SurveyId = address.SurveyId;
            Details = address.Details;
            AppointmentDate = address.AppointmentDate;
            AppointmentEndDate = address.AppointmentEndDate;
            CanStartOrResume = address.IsInterviewingAllowed;
            UseQuota = useQuota;
            LastResponseCodeDescription = address.DisplayedResponseCode;
            IsResume = address.IsInterviewingResumed;
        }
    }
}
