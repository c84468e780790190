using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtoBuf;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>A list of quota levels fetched for a quota variable, kept so a resume gets it again.</summary>
    [ProtoContract]
    public class LfqList
    {
        [ProtoMember(1)]
        public string VariableName { get; set; }

        [ProtoMember(2)]
        public List<string> Levels { get; set; } = new List<string>();

        [ProtoMember(3)]
        public int AvailableLevelCount { get; set; }
    }

    /// <summary>
    /// History holds every list fetched in this interview, in request order. CurrentIndex is the
    /// slot the next request is matched against; it moves forward on each request and back on each
    /// undo.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    internal class LfqListState : IState
    {
        [ProtoMember(1)]
        public List<LfqList> History { get; set; } = new List<LfqList>();

        [ProtoMember(2)]
        public int CurrentIndex { get; set; }
    }

    /// <summary>
    /// Fetches quota level lists through the host's ILfqListAccessor; while an interview is
    /// resumed, or after going back, the lists fetched before are given again.
    /// </summary>
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal class LfqListProvider : ExecutionContextExtensionBase<ILfqListProvider, LfqListState>, ILfqListProvider
    {
        private readonly IChangeFactory _changeFactory;
        private readonly ILfqListAccessor _lfqListAccessor;

        public LfqListProvider(IChangeFactory changeFactory, ILfqListAccessor lfqListAccessor)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _changeFactory = changeFactory;
            _lfqListAccessor = lfqListAccessor;
        }

        public IEnumerable<LfqList> History
        {
            get { return State.History; }
            // A null assignment gives an empty history rather than null, so GetLfqListAsync can
            // always read Count and index into it.
            set { State.History = value == null ? new List<LfqList>() : value.ToList(); }
        }

        public async Task<LfqListResult> GetLfqListAsync(string quotaVariableName, CancellationToken cancellationToken)
        {
            LfqList list;
            // A stored list is reused only when it sits at CurrentIndex and was fetched for the
            // same variable. A different variable at that slot means the interview took another
            // path, so the list is fetched again.
            if (State.CurrentIndex < State.History.Count && State.History[State.CurrentIndex].VariableName == quotaVariableName)
            {
                list = State.History[State.CurrentIndex];
            }
            else
            {
                // With no accessor bound, or a null result, the list is empty and
                // AvailableLevelCount is 0. That empty list is still stored and replayed later.
                var result = _lfqListAccessor == null
                    ? null
                    : await _lfqListAccessor.GetListAsync(ExecutionContext, quotaVariableName, Enumerable.Empty<KeyValuePair<string, string>>(), cancellationToken);
                list = new LfqList
                {
                    VariableName = quotaVariableName,
                    Levels = result?.Levels?.ToList() ?? new List<string>(),
                    AvailableLevelCount = result?.AvailableLevelCount ?? 0
                };
                // Entries from CurrentIndex on belong to the path that was left. For example, with
                // 3 entries and CurrentIndex 1, one entry is kept and the new list becomes the
                // second.
                State.History = State.History.Take(State.CurrentIndex).ToList();
                State.History.Add(list);
            }

            // Both branches advance the index and record one change, so each call is undone by
            // exactly one LfqListChange.
            State.CurrentIndex++;
            ExecutionContext.GetExtension<IPosition>().Current.ChangeHistory.Add(_changeFactory.CreateTypedChange<LfqListChange>());

            return new LfqListResult { Levels = list.Levels, AvailableLevelCount = list.AvailableLevelCount };
        }

        public void UndoChange()
        {
            State.CurrentIndex--;
        }
    }

    [ProtoContract(AsReferenceDefault = true)]
    internal class LfqListChange : ChangeItemBase, IChange
    {
        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");
            cancellationToken.ThrowIfCancellationRequested();

            context.GetExtension<ILfqListProvider>().UndoChange();

            return Task.CompletedTask;
        }
    }
}
