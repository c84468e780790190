/*
 * A block surrogate that drops blocks: both converters return null. Any block mapped through it is
 * written as absent and read back as null, and TreePath is never filled.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
	using global::ProtoBuf;

	[ProtoContract(AsReferenceDefault = true)]
	internal class NullBlockSurrogate
	{
		[ProtoMember(1)]
		internal Queue<string> TreePath { get; set; }

		[ProtoConverter]
		public static NullBlockSurrogate To(IBlock value)
		{
			return null;
		}

		[ProtoConverter]
		public static IBlock From(NullBlockSurrogate value)
		{
			return null;
		}
	}
}
