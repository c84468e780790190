/*
 * Serializable state for an integer argument. The copy constructor takes the source's Value, and
 * ArgumentType reports Integer so ArgumentSurrogate's switch can pick this class.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
	using global::ProtoBuf;
	using Nfield.InterviewEngine.Helpers;

	[ProtoContract]
	internal class IntegerArgumentState : ArgumentStateBase, IIntegerArgument
	{
		public IntegerArgumentState()
		{
		}

		public IntegerArgumentState(IIntegerArgument source)
		{
			Ensure.ArgumentNotNull(source, "source");

			Value = source.Value;
		}

		[ProtoMember(1)]
		public int Value { get; set; }

		public override ArgumentType ArgumentType
		{
			get { return ArgumentType.Integer; }
		}
	}
}
