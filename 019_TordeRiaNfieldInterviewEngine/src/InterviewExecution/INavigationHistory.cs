/*
 * Declares a try-style check for a navigation path to given InterviewData, and a step that records
 * moving to a new screen together with the button used.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface INavigationHistory
    {
        bool TryGetNavigationPathTo(InterviewData interviewData);
        void NavigateToScreen(ButtonDefinition buttonUsed, Screen newScreen);
    }
}
