/*
 * Zero-pads an Int32 to eight digits with invariant culture; 42 gives "00000042", -42 gives
 * "-00000042".
 */
using System;
using System.Globalization;

namespace TordeRia
{
    public static class IntegerExtensions
    {
        public static String ConvertToEightCharacters(this Int32 number)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0:D8}", number);
        }
    }
}
