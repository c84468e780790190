/*
 * The channel an interview runs on; Unknown is the zero default.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public enum InterviewChannel
    {
        Unknown,

        Cati,
        Online,
        Capi,
    }
}
