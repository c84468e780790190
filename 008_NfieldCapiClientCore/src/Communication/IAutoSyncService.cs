/*
 * Starts and stops automatic syncing, with Stop returning a Task to await, and keeps a clearable
 * queue of survey ids to sync.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Communication
{
    public interface IAutoSyncService
    {
        void Start();

        [SuppressMessage( "Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Stop" )]
        Task Stop();

        void EnqueueSync(string surveyId);
        void ClearQueue();
    }
}
