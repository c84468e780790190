/*
 * Carries a field's position, length, fraction and options through protobuf-net.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
	using global::ProtoBuf;

	[ProtoContract(AsReferenceDefault = true)]
	internal class FieldSurrogate: IField
	{
		[ProtoMember(1)]
		public int Position { get; private set; }

		[ProtoMember(2)]
		public int Length { get; private set; }

		[ProtoMember(3)]
		public int Fraction { get; private set; }

		[ProtoMember(4)]
		public FieldOptions Options { get; private set; }

		public FieldSurrogate()
		{
		}

		public FieldSurrogate(int position, int length, int fraction, FieldOptions options)
		{
			Options = options;
			Fraction = fraction;
			Length = length;
			Position = position;
		}

		[ProtoConverter]
		public static FieldSurrogate To(IField value)
		{
			// Null stays null; otherwise the four values are copied into a new surrogate.
			return value == null ? null : new FieldSurrogate(value.Position, value.Length, value.Fraction, value.Options);
		}

		/// <summary>
		/// The surrogate implements IField itself, so reading returns it directly with no further
		/// conversion.
		/// </summary>
		[ProtoConverter]
		public static IField From(FieldSurrogate value)
		{
			return value;
		}
	}
}
