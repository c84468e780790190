/*
 * Serialized state of the position tracker. The constructor starts with an empty stack. Reference
 * tracking lets CurrentPosition and a stacked entry deserialize as one object, which the
 * ReferenceEquals check in Position compares against.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault=true)]
    internal class PositionState : IState
    {
        public PositionState()
        {
            PositionHistory = new Stack<PositionItem>();
        }

        [ProtoMember(1)]
        public PositionItem CurrentPosition { get; set; }
        [ProtoMember(2)]
        public Stack<PositionItem> PositionHistory { get; set; }
        [ProtoMember(3)]
        public int ScreenCount { get; set; }
        [ProtoMember(4)]
        public IExecutingBlock CurrentRepeat { get; set; }
    }
}
