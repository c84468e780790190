/*
 * Formats the low 24 bits of a color as uppercase HTML hex and drops alpha, so 0xFF336699 gives
 * "#336699".
 */
namespace TordeRia.Nfield.Interviewing.Extensions
{
    public static class ColorTranslator
    {
        public static string ToHtml(long color)
        {
            var red = (color >> 16) & 0xFF;
            var green = (color >> 8) & 0xFF;
            var blue = color & 0xFF;

            return "#" + red.ToString("X2") + green.ToString("X2") + blue.ToString("X2");
        }
    }
}
