/*
 * Holds respondent data as protobuf-serializable state, mapping each case-insensitive name to its
 * values, starting as an empty dictionary.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[ProtoContract(AsReferenceDefault = true)]
	internal class InterviewRespondentDataState : IState
	{
		[ProtoMember(1)]
		internal IDictionary<string, string[]> RespondentData { get; set; }

		public InterviewRespondentDataState()
		{
			RespondentData = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
		}
	}
}
