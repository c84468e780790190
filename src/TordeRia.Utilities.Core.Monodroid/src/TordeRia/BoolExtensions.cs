/*
 * Turns booleans into ON/OFF or Yes/No labels; the nullable overloads return an empty string for
 * null and otherwise defer to the non-nullable ones.
 */
using System;

namespace TordeRia
{
    public static class BoolExtensions
    {
        public static String ToOnOff(this Boolean? value)
        {
            if (!value.HasValue)
                return String.Empty;

            return ToOnOff(value.Value);
        }

        public static String ToOnOff(this Boolean value)
        {
            // Labels are fixed English text; this pair is uppercase, unlike the title-case Yes/No
            // below.
            return value ? "ON" : "OFF";
        }

        public static String ToYesNo(this Boolean? value)
        {
            if (!value.HasValue)
                return String.Empty;

            return ToYesNo(value.Value);
        }

        public static String ToYesNo(this Boolean value)
        {
            return value ? "Yes" : "No";
        }
    }
}
