/*
 * Creates paragraph builders with an id and, optionally, a display hint.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphBuilderFactory
    {
        IParagraphBuilder CreateParagraphBuilder(string paragraphId);
        IParagraphBuilder CreateParagraphBuilder(string paragraphId, string displayHint);
    }
}
