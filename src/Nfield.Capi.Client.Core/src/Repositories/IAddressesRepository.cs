/*
 * Reads and writes addresses within a survey and sampling point, along with their appointments,
 * sample data and last contact date. The view-model queries take a three-string predicate
 * returning bool, so the caller supplies the resume check for each address.
 */
using System;
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IAddressesRepository
    {
        IEnumerable<AddressViewModel> GetAddressesForSamplingPoint(string surveyId, string samplingPointId, Func<string, string, string, bool> canBeResumed);

        IEnumerable<Address> GetAddresses(string surveyId, string samplingPointId);
        
        /// <summary>
        /// The ids go address, sampling point, survey here, but survey first in GetAddresses. All
        /// the ids are strings, so a swapped order still compiles.
        /// </summary>
        Address GetAddress(string addressId, string samplingPointId, string surveyId);

        void StoreAddress(Address address);

        AddressViewModel FindAddress(string addressId, string samplingPointId, string surveyId, Func<string, string, string, bool> canBeResumed);

        void UpdateAddress(Address address);

        AppointmentViewModel GetAppointmentDetails(string addressId, string samplingPointId, string surveyId);

        /// <summary>
        /// Returns a nullable DateTime, so callers must handle null.
        /// </summary>
        DateTime? GetAppointmentForSamplingPoint(string surveyId, string samplingPointId);

        DateTime? GetAppointmentForSurvey(string surveyId);

        IEnumerable<AddressSampleData> GetAddressSampleData(string addressId, string samplingPointId, string surveyId);
            
        IEnumerable<AppointmentViewModel> AllAppointments { get; }
        
        void UpdateLastContactDate(string addressId, string samplingPointId, string surveyId, DateTime lastContactDate);
    }
}
