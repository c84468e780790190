/*
 * Declares creation of a screen builder from a screen id.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IScreenBuilderFactory
    {
        IScreenBuilder CreateScreenBuilder(string screenId);
    }
}
