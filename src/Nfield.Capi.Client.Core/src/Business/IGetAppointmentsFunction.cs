using Nfield.Capi.Client.Core.Business.Models;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Returns the addresses that have an appointment.
    /// </summary>
    public interface IGetAppointmentsFunction : IFunction<IEnumerable<AddressItem>>
    {
    }
}
