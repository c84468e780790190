/*
 * Selects a fresh or resumed interview start; Unknown is the zero value, so an unset field reads
 * as Unknown.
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
