/*
 * One entry of the position history: the block shown, its runtime and screen ids, a back flag, and
 * the change history that is undone when the interview steps back past it.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class PositionItem
    {
        [ProtoMember(1)]
        public IBlock Block { get; set; }
        [ProtoMember(2, AsReference = true)]
        public IChangeHistory ChangeHistory { get; set; }
        [ProtoMember(3)]
        public string ScreenId { get; set; }
        [ProtoMember(4)]
        public bool BackEnabled { get; set; }
        [ProtoMember(5)]
        public string BlockRuntimeId { get; set; }
    }
}
