/*
 * A named text style with integer foreground and background colours, a font name, a size in points
 * and combinable font style flags.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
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
