/*
 * Serialized holder of the last stratification rejection reason; it starts as an empty string, not
 * null.
 */
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class StratificationState : IState
    {
        [ProtoMember(1)]
        public string LastStratificationRejectionReason { get; set; } = string.Empty;
    }
}
