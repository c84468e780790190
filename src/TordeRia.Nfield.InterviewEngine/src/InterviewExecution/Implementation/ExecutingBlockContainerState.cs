/*
 * Holds the executing block for each block execution id as the protobuf-serialized state of
 * ExecutingBlockContainer; the constructor starts the map empty, so lookups need no null check.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation {
	[ProtoContract(AsReferenceDefault = true)]
	internal class ExecutingBlockContainerState : IState
	{
		public ExecutingBlockContainerState()
		{
			ExecutingBlocks = new Dictionary<long, IExecutingBlock>();
		}

		[ProtoMember(1)]
		public IDictionary<long, IExecutingBlock> ExecutingBlocks { get; set; }
	}
}
