/*
 * Declares a local date together with its offset from UTC, counted in minutes.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface ILocalDateProvider
    {
        DateTime LocalDate { get; }
        int UtcOffsetInMinutes { get; }
    }
}
