/*
 * Runs named external requests for an interview and keeps an ordered history of their results in
 * RequestState, with a cursor that advances on each call. If the history entry at the cursor
 * matches the new request by name, URL and payload, its stored response is returned instead of
 * calling the executor again. A failed stored entry is re-executed unless the interview is
 * resuming. Each tracked call adds a RequestStateChange to the current position's change history,
 * and undoing that change steps the cursor back. Requests made inside the init block skip the
 * history entirely.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Interfaces;
    using Extensions;
    using DependencyInjection;
    using Helpers;

    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    class RequestProvider : ExecutionContextExtensionBase<IRequestProvider, RequestState>, IRequestProvider
    {
        private readonly IRequestExecutor _requestExecutor;
        private readonly IChangeFactory _changeFactory;
        private IPosition _position;
        private IInterviewResumeState _interviewResumeState;
        private IVariableTable _variableTable;
        private IInterviewInitState _initState;

        public RequestProvider(IRequestExecutor requestExecutor, IChangeFactory changeFactory)
        {
            _requestExecutor = requestExecutor;
            _changeFactory = changeFactory;
        }


        /// <summary>
        /// Each of these extension lookups is resolved from ExecutionContext on first use and then
        /// cached for the lifetime of this instance.
        /// </summary>
        private IPosition Position => _position ?? (_position = ExecutionContext.GetExtension<IPosition>());

        private IInterviewResumeState InterviewResumeState => _interviewResumeState ?? (_interviewResumeState = ExecutionContext.GetExtension<IInterviewResumeState>());

        private IVariableTable VariableTable => _variableTable ?? (_variableTable = ExecutionContext.GetExtension<IVariableTable>());

        private IInterviewInitState InitState => _initState ?? (_initState = ExecutionContext.GetExtension<IInterviewInitState>());

        public async Task<ResponseData> ExecuteRequestAsync(string requestName, global::System.Threading.CancellationToken cancellationToken)
        {
            // The request is resolved first, with variables filled in through GetVariableValue,
            // because both the executed call and the history match use its payload and URL.
            var request = await GetRequestAsync(requestName, cancellationToken);

            // Init-block requests are executed directly: nothing is recorded, the cursor does not
            // move and no undoable change is added.
            if (InitState.IsInInitBlock)
            {
                var initResponse = await _requestExecutor.ExecuteRequestAsync(request, cancellationToken);
                return initResponse;
            }

            RequestData historyData = null;

            // Only the entry at the cursor is considered for reuse. For example, CurrentIndex 2
            // with three entries compares against the third entry, and CurrentIndex 3 finds
            // nothing.
            if (State.CurrentIndex < History.Count())
            {
                var dataHistory = History.ElementAt(State.CurrentIndex);
                if (IsApplicableRequest(requestName, request, dataHistory))
                {
                    historyData = dataHistory;
                }
            }

            ResponseData responseData;
            // The request is executed again when nothing matched, or when the stored call failed
            // (ErrorCode above 0) and the interview is not resuming. While resuming, a stored
            // error is replayed as it is.
            if (historyData == null || (historyData.ErrorCode > 0 && !InterviewResumeState.IsResuming))
            {
                var response = await _requestExecutor.ExecuteRequestAsync(request, cancellationToken);
                responseData = response;
                // AddToHistory drops every entry from the cursor onward before appending, so a
                // fresh result replaces the stale entries after it.
                AddToHistory(State.CurrentIndex, new RequestData
                                                 {
                                                     RequestName = requestName,
                                                     Payload = request.Payload,
                                                     ErrorCode = responseData.ErrorCode,
                                                     Response = responseData.Content,
                                                     Url = request.Url
                                                 });
            }
            else
            {
                responseData = new ResponseData
                              {
                                  ErrorCode = historyData.ErrorCode,
                                  Content = historyData.Response
                              };
            }
            // The cursor advances for both fresh and replayed results, so the next request is
            // compared with the next slot.
            State.CurrentIndex++;

            // The change is recorded on the current position so that undoing that position moves
            // the cursor back over this request.
            var changes = Position.Current.ChangeHistory;
            changes.Add(_changeFactory.CreateTypedChange<RequestStateChange>());

            return responseData;
        }

        /// <summary>
        /// A stored null URL matches any URL. The names and payloads must be equal by ordinal
        /// string comparison.
        /// </summary>
        private static bool IsApplicableRequest(string requestName, IRequestDescription request, RequestData dataHistory)
        {
            return dataHistory.RequestName == requestName
                   &&
                   (dataHistory.Url == null || dataHistory.Url == request.Url)
                   &&
                   dataHistory.Payload == request.Payload;
        }

        private Task<IRequestDescription> GetRequestAsync(string requestName, global::System.Threading.CancellationToken cancellationToken)
        {
            return _requestExecutor.GetRequestAsync(ExecutionContext, requestName, GetVariableValue, cancellationToken);
        }

        /// <summary>
        /// An unknown variable yields null. A variable with MaxIndex 0 yields its own value; any
        /// other variable yields the value of element 1.
        /// </summary>
        private string GetVariableValue(string variableName)
        {
            var variable = VariableTable.GetVariable(variableName, 0);
            if (variable == null)
            {
                return null;
            }

            return variable.MaxIndex == 0
                ? variable.Value.ToString()
                : variable[1].Value.ToString();
        }

        /// <summary>
        /// Example: with 5 entries and index 2, the first 2 are kept and the new one is appended,
        /// leaving 3. If index is at or beyond the count, nothing is removed.
        /// </summary>
        private void AddToHistory(int index, RequestData data)
        {
            var historyCount = State.History.Count;

            if (historyCount > index)
            {
                State.History = State.History.Take(index).ToList();
            }

            State.History.Add(data);
        }

        #region IRequestProvider Members



        /// <summary>
        /// The setter replaces the list but leaves CurrentIndex unchanged. A null value becomes an
        /// empty list, and any other value is copied into a new list.
        /// </summary>
        public IEnumerable<RequestData> History
        {
            get => State.History;
            set
            {
                if (value == null)
                {
                    State.History = new List<RequestData>();
                    return;
                }

                State.History = value.ToList();
            }
        }

        /// <summary>
        /// Only the cursor moves back. History entries stay, so the next call compares against the
        /// entry at the previous slot.
        /// </summary>
        public void UndoChange()
        {
            State.CurrentIndex--;
        }

        #endregion
    }
}
