/*
 * Lists the page kinds: the introduction or the questionnaire.
 */
namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    public enum CurrentPageType
    {
        Introduction,
        Questionnaire
    }
}
