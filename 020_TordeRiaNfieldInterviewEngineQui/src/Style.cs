/*
 * Plain data for one text style; the colors are ARGB ints as StylesBlock packs them, with 0 for a
 * color flagged 0x80.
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
