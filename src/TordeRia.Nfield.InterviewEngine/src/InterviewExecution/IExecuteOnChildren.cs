/*
 * Runs an asynchronous action over the document elements of a block, beginning at startBlock; the
 * ChildExecuteResult returned for each element is handed back to the walker. It is cancellable
 * through the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IExecuteOnChildren
    {
        Task ExecuteAsync(IBlock block, Func<IDocumentElement<IBlock>, Task<ChildExecuteResult>> actionToPerform, IDocumentElement<IBlock> startBlock, CancellationToken cancellationToken);
    }
}
