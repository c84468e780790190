/*
 * Execution-context extension that keeps external data fetches in an ordered history inside
 * ExternalDataState. CurrentIndex marks the next entry to replay. Each GetDataAsync call either
 * reuses the entry at CurrentIndex or calls IExternalDataAccessor and records the response,
 * dropping later entries. Either way it advances the index and adds an ExternalDataChange to the
 * current position's change history. Undoing that change calls UndoChange, which moves the index
 * back so the fetch can be replayed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
	internal class ExternalDataProvider : ExecutionContextExtensionBase<IExternalDataProvider, ExternalDataState>, IExternalDataProvider
	{
		private readonly IExternalDataAccessor _externalDataAccessor;
		private readonly IChangeFactory _changeFactory;
		private IPosition _position;
		private IInterviewInitState _initState;
		private IInterviewResumeState _interviewResumeState;

		public ExternalDataProvider(IExternalDataAccessor externalDataAccessor, IChangeFactory changeFactory)
		{
			Ensure.ArgumentNotNull(externalDataAccessor, "externalDataAccessor");
			Ensure.ArgumentNotNull(changeFactory, "changeFactory");
			_changeFactory = changeFactory;
			_externalDataAccessor = externalDataAccessor;
		}

		/// <summary>
		/// Resolved from ExecutionContext on first use and then cached, as are the resume and init
		/// states below.
		/// </summary>
		private IPosition Position => _position ?? (_position = ExecutionContext.GetExtension<IPosition>());

		private IInterviewResumeState InterviewResumeState
		{
			get
			{
				return _interviewResumeState ?? (_interviewResumeState = ExecutionContext.GetExtension<IInterviewResumeState>());
			}
		}

		private IInterviewInitState InitState
		{
			get
			{
				return _initState ?? (_initState = ExecutionContext.GetExtension<IInterviewInitState>());
			}
		}

		public async Task<ExternalData> GetDataAsync(string userQuery, CancellationToken cancellationToken)
		{
			ExternalData resulet = null;

			ExternalData historyData = null;
			// Replay is possible only while CurrentIndex lies inside the history. Past its end,
			// every call fetches.
			if (this.State.CurrentIndex < this.History.Count())
			{
				historyData = this.History.ElementAt(this.State.CurrentIndex);
				// A cached entry is reused only for identical query text and never inside an init
				// block. A cached error is reused only while resuming.
				if (historyData.UserQuery == userQuery && !this.InitState.IsInInitBlock)
				{
					// External errors should be thrown only first time
					if (historyData.ErrorCode == 0 || this.InterviewResumeState.IsResuming)
					{
						resulet = historyData;
					}
				}
			}

			// When resulet is set, historyData is that same entry, so it is non-null here. A
			// cached error code of 2 outside a resume therefore triggers a fresh fetch.
			if (resulet == null || this.InitState.IsInInitBlock || (historyData.ErrorCode > 0 && !InterviewResumeState.IsResuming))
			{
				var response = await _externalDataAccessor.GetDataAsync(ExecutionContext, userQuery, cancellationToken).ConfigureAwait(false);
				resulet = new ExternalData
				{
					UserQuery = userQuery,
					ErrorCode = response.ErrorCode,
					Data = response.Data
				};
				// The history gets its own ExternalData instance, but its Data refers to the same
				// rows as the returned object.
				this.AddToHistory(State.CurrentIndex, new ExternalData
				{
					ErrorCode = resulet.ErrorCode,
					UserQuery = userQuery,
					Data = resulet.Data
				});
			}
			// The index advances on both paths, and each call adds exactly one change, so every
			// undo reverses one fetch.
			State.CurrentIndex++;
			var changeHistory = this.Position.Current.ChangeHistory;
			changeHistory.Add(this._changeFactory.CreateTypedChange<ExternalDataChange>());
			return resulet;
		}

		/// <summary>
		/// Entries at or after index are dropped before appending, so a new fetch after an undo
		/// replaces the old branch. With five entries and index 2, entries 2 to 4 are removed and
		/// the new one becomes entry 2.
		/// </summary>
		private void AddToHistory(int index, ExternalData data)
		{
			var count = this.State.History.Count;
			if (count > index)
			{
				State.History = State.History.Take(index).ToList();
			}
			this.State.History.Add(data);
		}

		public IEnumerable<ExternalData> History
		{
			get
			{
				return this.State.History;
			}
			// A null value resets to an empty list. Any other sequence is copied into a new list.
			set
			{
				if (value == null)
				{
					this.State.History = new List<ExternalData>();
				}
				else
				{
					this.State.History = new List<ExternalData>(value);
				}
			}
		}

		public void UndoChange()
		{
			// After this, the next GetDataAsync compares its query against the entry that was just
			// undone.
			State.CurrentIndex--;
		}
	}
}
