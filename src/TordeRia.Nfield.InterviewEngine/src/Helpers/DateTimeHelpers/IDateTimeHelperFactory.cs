/*
 * Declares creation of a date time helper from a date time string.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.Helpers.DateTimeHelpers
{
    internal interface IDateTimeHelperFactory
    {
        IDateTimeHelper GetDateTimeHelper(String dateTime);
    }
}
