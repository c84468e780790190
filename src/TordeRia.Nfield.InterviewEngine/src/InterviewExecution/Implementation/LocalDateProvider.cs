using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ProtoBuf;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// Serialized with the interview, so the dates handed out before are still there after a
    /// resume.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    internal class LocalDateState : IState, IHistoryItemState<LocalDateItem>
    {
        public LocalDateState()
        {
            History = new List<LocalDateItem>();
        }

        [ProtoMember(1)]
        public IList<LocalDateItem> History { get; set; }

        [ProtoMember(2)]
        public int CurrentIndex { get; set; }
    }

    /// <summary>
    /// Hands out the local date for date blocks; each one is kept in the history, so going back
    /// and resuming give the same dates again.
    /// </summary>
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal class LocalDateProvider : ItemWithHistoryProviderBase<LocalDateItem, ILocalDateProvider, LocalDateState, LocalDateChange>, ILocalDateProvider
    {
        public LocalDateProvider(IChangeFactory changeFactory)
            : base(changeFactory)
        {
        }

        public override LocalDateItem CurrentValue
        {
            get
            {
                // DateTime.Now is read once so the date and its offset describe the same instant.
                // A second read could fall on the other side of a daylight-saving switch. At UTC+2
                // the offset is 120.
                var now = DateTime.Now;
                return new LocalDateItem { DateTime = now, OffsetInMinutes = (int)TimeZoneInfo.Local.GetUtcOffset(now).TotalMinutes };
            }
        }

        public LocalDateItem GenerateNextItem() => NextItem;
    }

    [ProtoContract(AsReferenceDefault = true)]
    internal class LocalDateChange : ChangeItemBase, IChange
    {
        /// <summary>
        /// The provider is resolved from the given context, so the undo acts on that context's
        /// history.
        /// </summary>
        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");
            cancellationToken.ThrowIfCancellationRequested();

            context.GetExtension<ILocalDateProvider>().UndoChange();

            return Task.CompletedTask;
        }
    }
}
