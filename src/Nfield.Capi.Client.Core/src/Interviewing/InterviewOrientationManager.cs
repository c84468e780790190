/*
 * Adapts the engine's asynchronous IOrientationProvider calls to the synchronous
 * ICapiOrientationProvider given to the constructor, which rejects a null provider through
 * Ensure.ArgumentNotNull. Each method forwards its call and returns an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IOrientationProvider), Behavior = BindingBehavior.Singleton)]
    public class InterviewOrientationManager:IOrientationProvider
    {
        private readonly ICapiOrientationProvider _capiOrientationProvider;

        public InterviewOrientationManager(ICapiOrientationProvider capiOrientationProvider)
        {
            Ensure.ArgumentNotNull(capiOrientationProvider, "capiOrientationProvider");
            _capiOrientationProvider = capiOrientationProvider;
        }

        public Task ApplyRequiredOrientationAsync(CancellationToken cancellationToken)
        {
            Unused.Parameter(cancellationToken);
            _capiOrientationProvider.ApplyRequiredOrientation();
            return Task.CompletedTask;
        }

        public Task SetRequiredOrientationAsync(InterviewOrientation orientation, bool immediate, CancellationToken cancellationToken)
        {
            Unused.Parameter(cancellationToken);
            // The cancellation token is not checked, so cancelling has no effect; orientation and
            // immediate are passed through unchanged.
            _capiOrientationProvider.SetRequiredOrientation(orientation, immediate);
            return Task.CompletedTask;
        }
    }
}
