/*
 * Holds an interview's audit log entries and the time of the last action as protobuf-serializable
 * state, starting with an empty entry list.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[ProtoContract(AsReferenceDefault = true)]
	public class InterviewAuditLogState : IState
	{
		public InterviewAuditLogState()
		{
			AuditLogEntries = new List<AuditLogEntry>();
		}
		[ProtoMember(1)]
		public IList<AuditLogEntry> AuditLogEntries { get; set; }

		[ProtoMember(2)]
		public DateTime LastActionTime { get; set; }
	}
}
