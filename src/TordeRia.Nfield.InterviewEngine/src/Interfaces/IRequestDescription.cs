/*
 * Declares a request as a URL together with a string payload.
 */
namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    public interface IRequestDescription
    {
        string Url { get; }
        string Payload { get; }
    }
}
