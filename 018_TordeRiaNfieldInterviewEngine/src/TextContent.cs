namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Paragraph can contain text of various types and in combination with varying styling elements (e.g. italic style, bolded...)
    /// </summary>
    public class TextContent : BasicParagraphContentValueBase
    {
        /// <summary>
        /// One plain text run within a paragraph. Line breaks are separate LineBreakContent items,
        /// not characters inside this value.
        /// </summary>
        public string Value { get; set; }
    }
}
