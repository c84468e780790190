/*
 * Interview states with fixed numeric values; None is zero and so the default.
 */
namespace Nfield.Capi.Client.Core.Model
{
    public enum InterviewState
    {
        None = 0,
        Appointment = 1,
        Suspended = 2,
        Unsuccessful = 3,
        Successful = 4,
        Unknown = 5,
    }
}
