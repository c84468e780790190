/*
 * Creates interviews without arguments; identity is set later through the returned IInterview's
 * setters.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public interface IInterviewFactory
    {
        IInterview CreateInterview();
    }
}
