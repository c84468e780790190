/*
 * Stores a DateTimeHolder as its tick count and DateTimeKind, and rebuilds a new holder from those
 * two values on reading.
 */
using System;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
	[ProtoContract(AsReferenceDefault = true)]
	internal struct DateTimeSurrogate {

		public DateTimeSurrogate(long ticks, DateTimeKind kind):this()
		{
			Ticks = ticks;
			Kind = kind;
		}

		[ProtoMember(1)]
		public long Ticks { get; private set; }

		[ProtoMember(2)]
		public DateTimeKind Kind { get; private set; }

		[ProtoConverter]
		public static DateTimeSurrogate To(DateTimeHolder dateTime)
		{
			// A null holder is written as default(DateTime), which is zero ticks with Unspecified
			// kind. From always returns a holder, so null reads back as a holder containing
			// DateTime.MinValue.
			return dateTime == null
				? new DateTimeSurrogate { Ticks = default(DateTime).Ticks, Kind = default(DateTime).Kind }
				: new DateTimeSurrogate
				{
					Ticks = dateTime.Value.Ticks,
					Kind = dateTime.Value.Kind
				};
		}

		[ProtoConverter]
		public static DateTimeHolder From(DateTimeSurrogate dateTimeSurrogate)
		{
			return new DateTimeHolder { Value = new DateTime(dateTimeSurrogate.Ticks, dateTimeSurrogate.Kind) };
		}
	}
}
