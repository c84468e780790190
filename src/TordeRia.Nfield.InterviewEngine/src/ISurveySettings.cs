/*
 * Survey settings that expose only a name.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    internal interface ISurveySettings
    {
        string Name { get; }
    }
}
