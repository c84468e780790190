/*
 * Serializes a block only as its tree path. On reading, that path is resolved against
 * ProtobufDeserializationStatic.Survey.Questionnaire, so that static must hold the survey before
 * deserializing starts.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
	using global::ProtoBuf;

	[ProtoContract(AsReferenceDefault = true)]
	internal class BlockSurrogate
	{
		[ProtoMember(1)]
		internal Queue<string> TreePath { get; set; }

		[ProtoConverter]
		public static BlockSurrogate To(IBlock value)
		{
			return value == null
				? null
				: new BlockSurrogate
				{
					TreePath = value.TreePath
				};
		}

		[ProtoConverter]
		public static IBlock From(BlockSurrogate value)
		{
			if (value == null)
			{
				return null;
			}
			
			// A surrogate without a path reads back as no block, the same as a null surrogate.
			if (value.TreePath == null)
			{
                return null;
			}

			var block = ProtobufDeserializationStatic.Survey.Questionnaire.LookupElementByTreePath(value.TreePath);
			return (IBlock)block;
		}
	}
}
