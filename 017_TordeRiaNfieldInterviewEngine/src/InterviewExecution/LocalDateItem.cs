namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    using System;

    /// <summary>
    /// Deconstruct lets callers write var (dateTime, offset) = item.
    /// </summary>
    internal struct LocalDateItem
    {
        public DateTime DateTime { get; set; }

        public void Deconstruct(out DateTime dateTime, out int offsetInMinutes)
        {
            dateTime = DateTime;
            offsetInMinutes = OffsetInMinutes;
        }

        public int OffsetInMinutes { get; set; }
    }
}
