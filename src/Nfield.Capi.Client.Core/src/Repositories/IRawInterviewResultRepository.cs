/*
 * Appends raw interview results to a log, clears the log, or deletes the records.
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
