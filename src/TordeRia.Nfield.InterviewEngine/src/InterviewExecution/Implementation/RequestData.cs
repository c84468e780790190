/*
 * Holds one recorded external request and its outcome: the request name, payload, URL, returned
 * error code and response text. Protobuf serializes it by field number, so it can sit in the
 * request history kept by RequestState and in ResumeData.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;

    using ProtoBuf;

    using TordeRia.Nfield.InterviewEngine.DependencyInjection;

    using static TordeRia.Ensure;

    [Serializable]
    [ProtoContract(AsReferenceDefault = true)]
    public class RequestData
    {
        [ProtoMember(1)]
        public string RequestName { get; set; }
        [ProtoMember(2)]
        public string Payload { get; set; }
        [ProtoMember(3)]
        public int ErrorCode { get; set; }
        [ProtoMember(4)]
        public string Response { get; set; }
        [ProtoMember(5)]
        public string Url { get; set; }

    }
}
