/*
 * Shared by the builders that hold paragraphs: they add paragraph builders, with or without a
 * display hint, expose the current one and their screen builder, and end the current paragraph.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphBuilderContainer
    {
        void EndCurrentParagraph();
        IScreenBuilder ScreenBuilder { get; }
        IParagraphContentContainer CurrentParagraphBuilder { get; }
        IParagraphContentContainer AddParagraphBuilder(string paragraphId);
        IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint);
    }
}
