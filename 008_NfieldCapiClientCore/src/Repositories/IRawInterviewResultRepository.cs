/*
 * Contract for appending raw interview results to a log, clearing the log and deleting records.
 */
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IRawInterviewResultRepository
    {
        void AddResultLog(RawInterviewResult rawInterviewResult);

        void ClearLog();

        void DeleteRecords();
    }
}
