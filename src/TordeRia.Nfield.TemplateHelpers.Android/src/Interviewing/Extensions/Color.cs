/*
 * Masks a signed 32-bit ARGB value into a non-negative long, so -1 gives 4294967295 (0xFFFFFFFF)
 * instead of staying negative.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.Interviewing.Extensions
{
    public static class Color
    {
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "argb")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Argb")]
        public static long FromArgb(int argb)
        {
            return argb & 0xFFFFFFFF;
        }
    }
}
