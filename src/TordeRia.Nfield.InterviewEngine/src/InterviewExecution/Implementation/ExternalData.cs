/*
 * Serializable record of one external data fetch: query text, error code and rows, mapped to
 * protobuf members 1 to 3 with reference tracking.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[ProtoContract(AsReferenceDefault = true)]
	[Serializable]
	public class ExternalData : IExternalData
	{
		[ProtoMember(1)]
		public string UserQuery { get; set; }

		[ProtoMember(2)]
		public int ErrorCode { get; set; }

		[ProtoMember(3)]
		public IEnumerable<ExternalDataRow> Data { get; set; }

		public ExternalData()
		{
			// Data starts as an empty list, so counting or enumerating rows on a new instance
			// yields nothing rather than failing.
			this.Data = new List<ExternalDataRow>();
		}
	}
}
