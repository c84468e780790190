/*
 * Keeps per-interview navigation bookkeeping in a protobuf-serializable state object: a counter
 * that numbers screens in history order, and the hash of the last handled request. Callers take
 * new numbers from NextHistoryOrder and test them with IsCurrentScreen, and compare an incoming
 * request hash with IsRefresh before recording it with StoreLastRequestHash.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal class NavigationHistory : ExecutionContextExtensionBase<INavigationHistory, NavigationHistoryState>, INavigationHistory
    {
        public int CurrentScreenHistoryOrder => this.State.CurrentOrder;

        public bool IsCurrentScreen(int historyOrder)
        {
            // A counter of 0 means no number has been handed out yet, so every history order
            // counts as current.
            return this.State.CurrentOrder == 0 || this.State.CurrentOrder == historyOrder;
        }

        /// <summary>
        /// Each read increments the stored counter, so the first value returned is 1 and reading it
        /// twice skips a number.
        /// </summary>
        public int NextHistoryOrder => ++this.State.CurrentOrder;

        public bool IsRefresh(int requestHash)
        {
            return this.State.LastRequestHash == requestHash;
        }

        public void StoreLastRequestHash(int requestHash)
        {
            this.State.LastRequestHash = requestHash;
        }
    }

    [ProtoContract(AsReferenceDefault = true)]
    internal class NavigationHistoryState : IState
    {
        [ProtoMember(1)]
        [Obsolete("Not used any more")]
        private readonly Stack<Entry> _stack = new Stack<Entry>();

        [ProtoMember(2)]
        public int CurrentOrder { get; set; }

        [ProtoMember(3)]
        public int LastRequestHash { get; set; }

        [ProtoContract(AsReferenceDefault = true)]
        internal class Entry
        {
            [ProtoMember(1)]
            public bool IsPage { get; set; }

            [ProtoMember(2)]
            public int HistoryOrder { get; set; }

            [ProtoMember(3)]
            public ButtonDefinition ButtonToNavigate { get; set; }

            [ProtoMember(4)]
            public List<ButtonDefinition> ExtraButtonsForPage = new List<ButtonDefinition>();
        }
    }
}
