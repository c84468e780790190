/*
 * How an interview is entered; Unknown is the default value.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public enum StartInterviewType
    {
        Unknown,
        Start,
        Resume
    }
}
