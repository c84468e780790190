/*
 * Serializable pair of a date-time and an offset in minutes; Deconstruct lets callers write var
 * (dateTime, offset) = item.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    internal struct LocalDateItem
    {
        [ProtoMember(1)]
        public DateTime DateTime { get; set; }

        public void Deconstruct(out DateTime dateTime, out int offsetInMinutes)
        {
            dateTime = DateTime;
            offsetInMinutes = OffsetInMinutes;
        }

        [ProtoMember(2)]
        public int OffsetInMinutes { get; set; }
    }
}
