/*
 * Data holder for a text style: an id, foreground and background colours as integers, font name,
 * point size and font style.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public class Style
    {
        public string StyleId { get; set; }
        public int ForegroundColor { get; set; }
        public int BackgroundColor { get; set; }
        public string FontName { get; set; }
        public int FontSizeInPoints { get; set; }
        public FontStyles FontStyle { get; set; }
    }
}
