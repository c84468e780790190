/*
 * Contract for storing and querying addresses within a survey's sampling points, along with their
 * view models, appointments and last contact dates. An address is identified by its address,
 * sampling point and survey ids, and the order of these ids varies between members.
 */
using System;
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IAddressesRepository
    {
        /// <summary>
        /// canBeResumed is a caller-supplied predicate over three strings; this signature does not
        /// name which ids they are.
        /// </summary>
        IEnumerable<AddressViewModel> GetAddressesForSamplingPoint(
            string surveyId,
            string samplingPointId,
            Func<string, string, string, bool> canBeResumed);

        IEnumerable<AppointmentViewModel> AllAppointments { get; }

        IEnumerable<Address> GetAddresses(string surveyId, string samplingPointId);

        Address GetAddress(string addressId, string samplingPointId, string surveyId);

        void StoreAddress(Address address);

        AddressViewModel FindAddress(string addressId, string samplingPointId, string surveyId, Func<string, string, string, bool> canBeResumed);

        void UpdateAddress(Address address);

        AppointmentViewModel GetAppointmentDetails(string addressId, string samplingPointId, string surveyId);

        /// <summary>
        /// Both appointment lookups return a nullable DateTime, so callers must handle null.
        /// </summary>
        DateTime? GetAppointmentForSamplingPoint(string surveyId, string samplingPointId);

        DateTime? GetAppointmentForSurvey(string surveyId);

        void UpdateLastContactDate(string addressId, string samplingPointId, string surveyId, DateTime lastContactDate);
    }
}
