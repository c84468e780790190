/*
 * Serializable record of a block, its runtime id and its screen id, each item with its own change
 * history.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    using QuickCode;
    using Helpers;
    using ProtoBuf;

    [ProtoContract(AsReferenceDefault = true)]
    internal class PositionItem
    {
        /// <summary>
        /// Each PositionItem starts with a new empty ChangeHistory, which is serialized with it as
        /// member 1.
        /// </summary>
        [ProtoMember(1)] 
        private readonly IChangeHistory _changeHistory = new ChangeHistory();

        [ProtoMember(2)]
        public IBlock Block { get; set; }

        [ProtoMember(3)]
        public string BlockRuntimeId { get; set; }

        [ProtoMember(4)]
        public string ScreenId { get; set; }

        public virtual IChangeHistory ChangeHistory
        {
            get
            {
                return _changeHistory;
            }
        }
    }
}
