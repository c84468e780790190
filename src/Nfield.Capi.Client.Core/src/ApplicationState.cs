/*
 * Holds one shared sync-in-progress flag; the singleton binding gives every consumer of the
 * interface the same instance.
 */
namespace Nfield.Capi.Client.Core
{
    using TordeRia.DependencyInjection;

    [Binding(typeof(IApplicationState), Behavior = BindingBehavior.Singleton)]
    public class ApplicationState : IApplicationState
    {
        public bool IsSyncing { get; set; }
    }
}
