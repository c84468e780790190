/*
 * Requests run asynchronously by id with cancellation and return ResponseData; a settable
 * RequestData history sits alongside, and UndoChange reverts a change.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IRequestProvider
    {
        IEnumerable<RequestData> History { get; set; }
        Task<ResponseData> ExecuteRequestAsync(string requestId, CancellationToken cancellationToken);

        void UndoChange();
    }
}
