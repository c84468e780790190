/*
 * Declares a holder of a settable date and time offset, exposing its UTC offset and a string form.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.Helpers.DateTimeHelpers
{
    public interface IDateTimeHelper
    {
        DateTimeOffset DateTimeOffset { get; set; }

        string UtcOffset { get; }

        String ToDateTimeString();
    }
}
