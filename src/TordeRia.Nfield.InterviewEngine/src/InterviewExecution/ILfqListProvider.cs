/*
 * Fetches an LfqListResult for a quota variable name and keeps a settable history that can be
 * undone.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface ILfqListProvider
    {
        Task<LfqListResult> GetLfqListAsync(string quotaVariableName, CancellationToken cancellationToken);
        IEnumerable<LfqList> History { get; set; }
        void UndoChange();
    }
}
