/*
 * Stores respondent data handed over to the interview as protobuf-serializable state, mapping each
 * case-insensitive name to an array of values.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[ProtoContract(AsReferenceDefault = true)]
	internal class InterviewHandedOverRespondentDataState : IState
	{
		[ProtoMember(1)]
		internal IDictionary<string, string[]> RespondentData { get; set; }

		public InterviewHandedOverRespondentDataState()
		{
			RespondentData = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
		}
	}
}
