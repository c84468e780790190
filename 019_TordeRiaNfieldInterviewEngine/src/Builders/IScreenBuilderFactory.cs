/*
 * Creates a screen builder for a screen id.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IScreenBuilderFactory
    {
        IScreenBuilder CreateScreenBuilder(string screenId);
    }
}
