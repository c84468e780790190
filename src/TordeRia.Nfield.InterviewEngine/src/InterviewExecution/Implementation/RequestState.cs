/*
 * Per-interview state of the request provider, serialized with protobuf: the list of recorded
 * request results and the cursor giving the entry that the next request is compared with.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Collections.Generic;

    using DependencyInjection;

    using ProtoBuf;

    [ProtoContract(AsReferenceDefault = true)]
    class RequestState : IState
    {
        public RequestState()
        {
            History = new List<RequestData>();
        }

        [ProtoMember(1)]
        public IList<RequestData> History { get; set; }

        [ProtoMember(2)]
        public int CurrentIndex { get; set; }
    }
}
