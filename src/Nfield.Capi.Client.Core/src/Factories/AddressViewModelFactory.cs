/*
 * Builds AddressAndQuotaViewModel instances by copying fields from either an AddressViewModel or a
 * stored ClientData.Address. Each overload rejects a null source before copying, and neither reads
 * any repository, so the result depends only on its argument.
 */
using Nfield.Capi.Client.Core.Model;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Factories
{
    /// <summary>
    /// Bound as a single shared instance; the class has no fields, so every caller can use the same
    /// object.
    /// </summary>
    [Binding(typeof(IAddressViewModelFactory), Behavior = BindingBehavior.Singleton)]
    public class AddressViewModelFactory : IAddressViewModelFactory
    {
        /// <summary>
        /// Copies identity, details, the appointment window, the last response code with its
        /// description and both interviewing flags one to one.
        /// </summary>
        public AddressAndQuotaViewModel CreateFrom(AddressViewModel addressViewModel)
        {
            Ensure.ArgumentNotNull(addressViewModel, nameof(addressViewModel));

            return new AddressAndQuotaViewModel
                   {
                       AddressId = addressViewModel.AddressId,
                       SamplingPointId = addressViewModel.SamplingPointId,
                       SurveyId = addressViewModel.SurveyId,
                       Details = addressViewModel.Details,
                       AppointmentDate = addressViewModel.AppointmentDate,
                       AppointmentEndDate = addressViewModel.AppointmentEndDate,
                       LastResponseCode = addressViewModel.LastResponseCode,
                       LastResponseCodeDescription = addressViewModel.LastResponseCodeDescription,
                       IsInterviewingAllowed = addressViewModel.IsInterviewingAllowed,
                       IsInterviewingResumed = addressViewModel.IsInterviewingResumed
                   };
        }

        /// <summary>
        /// Unlike the view-model overload, this one sets no response code, description or
        /// interviewing flags, so those properties keep their default values on the result.
        /// </summary>
        public AddressAndQuotaViewModel CreateFrom(ClientData.Address address)
        {
            Ensure.ArgumentNotNull(address, nameof(address));

            return new AddressAndQuotaViewModel
                   {
                       AddressId = address.AddressId,
                       SamplingPointId = address.SamplingPointId,
                       SurveyId = address.SurveyId,
                       Details = address.Details,
                       AppointmentDate = address.AppointmentDate,
                       AppointmentEndDate = address.AppointmentEndDate
                   };
        }
    }
}
