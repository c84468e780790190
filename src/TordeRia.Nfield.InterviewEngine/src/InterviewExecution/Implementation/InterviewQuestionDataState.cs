/*
 * Keeps question data items keyed by id with case-insensitive lookup, plus a maximum record
 * position, as protobuf-serializable state.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[ProtoContract(AsReferenceDefault = true)]
	internal class InterviewQuestionDataState: IState
	{
		[ProtoMember(1)]
		internal IDictionary<string, IQuestionData> DataItems { get; private set; }

		[ProtoMember(2)]
		internal int MaxPosition { get; set; }

		
		public InterviewQuestionDataState()
		{
			DataItems = new Dictionary<string, IQuestionData>(StringComparer.OrdinalIgnoreCase);
		}
	}
}
