namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Content is used for adding line breaks inside the paragraph content
    /// </summary>
    public class LineBreakContent : BasicParagraphContentValueBase
    {
    }
}
