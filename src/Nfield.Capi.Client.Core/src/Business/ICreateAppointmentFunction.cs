using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Creates an appointment for an address; true when it was stored.
    /// </summary>
    public interface ICreateAppointmentFunction : IFunction<AppointmentItem, bool>
    {
    }
}
