/*
 * Interview states backed by int: None is explicitly 0, then Appointment 1 through Unknown 5.
 */
namespace Nfield.Capi.Client.Core.Model
{
    public enum InterviewState
    {
        None = 0,
        Appointment,
        Suspended,
        Unsuccessful,
        Successful,
        Unknown
    }
}
