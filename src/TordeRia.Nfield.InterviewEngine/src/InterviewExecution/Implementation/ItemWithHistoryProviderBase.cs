/*
 * Base class for providers that hand out one value per request and keep those values in a history
 * on the typed state, so an interview can replay them when it resumes. Each read of NextItem takes
 * the value at the current index, moves the index on, and logs a TChange on the current position.
 * UndoChange moves the index back without touching the history. Position and resume state are
 * looked up on the execution context the first time they are used, so they need an attached
 * context.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal abstract class ItemWithHistoryProviderBase<TItem, TExtensionType, TState, TChange> : ExecutionContextExtensionBase<TExtensionType, TState>
		where TItem : struct
		where TState : class, IState, IHistoryItemState<TItem>
		where TChange : IChange, new()
	{
		private IPosition _position;
		private IInterviewResumeState _resumeState;
		private readonly IChangeFactory _changeFactory;

		protected ItemWithHistoryProviderBase(IChangeFactory changeFactory)
		{
			Ensure.ArgumentNotNull(changeFactory, "changeFactory");
			_changeFactory = changeFactory;
		}

		private IPosition Position
		{
			// Fetched once and then cached, so a later change of the context's extension is not
			// picked up.
			get { return _position ?? (_position = ExecutionContext.GetExtension<IPosition>()); }
		}

		protected IInterviewResumeState ResumeState
		{
			get { return _resumeState ?? (_resumeState = ExecutionContext.GetExtension<IInterviewResumeState>()); }
		}

		public TItem NextItem
		{
			get
			{
				var item = GetExistingOrCurrent();
				State.CurrentIndex++;
				// NOTE: For this to work, the value must always be accessed (e.g. item value needed to show BRs), and not only when rendered!!
				Position.Current.ChangeHistory.Add(_changeFactory.CreateTypedChange<TChange>());
				return item;
			}
		}

		public abstract TItem CurrentValue { get; }

		public IEnumerable<TItem> History
		{
			get { return State.History; }
			set { State.History = value == null ? new List<TItem>() : value.ToList(); }
		}

		public void UndoChange()
		{
			// Only steps the index back; the stored value stays in History and is replayed or
			// overwritten on the next read.
			State.CurrentIndex--;
		}

		private TItem GetExistingOrCurrent()
		{
			var item = CurrentValue;
			// Example: History [a,b,c], CurrentIndex 1. When resuming, b is returned. Otherwise
			// Count 3 > 2, so the history is cut to [a,b] and slot 1 is set to the current value.
			// With CurrentIndex 3 the value is appended instead.
			if (State.CurrentIndex < State.History.Count)
			{
				if (ResumeState.IsResuming)
				{
					item = State.History[State.CurrentIndex];
				}
				else
				{
					if (State.History.Count > State.CurrentIndex + 1)
						State.History = State.History.Take(State.CurrentIndex + 1).ToList();
					State.History[State.CurrentIndex] = item;
				}
			}
			else
			{
				State.History.Add(item);
			}
			return item;
		}
	}
}
