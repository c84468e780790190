/*
 * Declares a holder of paragraph builders tied to a segment builder. Paragraphs are added with or
 * without a display hint, and the current one can be read and ended.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphBuilderContainer
    {
        void EndCurrentParagraph();

        ISegmentBuilder SegmentBuilder { get; }

        IParagraphContentContainer CurrentParagraphBuilder { get; }

        IParagraphContentContainer AddParagraphBuilder(string paragraphId);
        
        IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint);
    }
}
