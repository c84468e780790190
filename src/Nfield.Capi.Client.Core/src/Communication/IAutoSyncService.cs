/*
 * Contract for automatic sync. Start and EnqueueSync take a cancellation token, EnqueueSync works
 * per survey id, and Stop returns a task to await.
 */
using System.Threading;
using System.Threading.Tasks;

using Nfield.Capi.Client.Core;

namespace Nfield.Capi.Client.Core.Communication
{
    public interface IAutoSyncService
    {
        void Start(CancellationToken cancellationToken);

        Task Stop();

        void EnqueueSync(string surveyId, CancellationToken cancellationToken);

        void ClearQueue();
    }
}
