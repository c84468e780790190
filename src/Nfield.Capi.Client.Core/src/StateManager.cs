/*
 * Holds one process-wide flag saying whether back navigation is allowed. The default and interview
 * states permit it, the transitioning and disallowed-page states forbid it, and the last On* call
 * wins.
 */
using System;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core
{
    /// <summary>
    /// The singleton binding means every consumer sees the same flag, and MarshalByRefObject lets
    /// it be used across application domain boundaries.
    /// </summary>
    [Binding(typeof(IStateManager), Behavior = BindingBehavior.Singleton)]
    public class StateManager : MarshalByRefObject, IStateManager
    {
        public bool IsBackButtonAllowed { get; private set; } = true;

        public void OnDefault()
        {
            IsBackButtonAllowed = true;
        }

        public void OnInterview()
        {
            IsBackButtonAllowed = true;
        }

        public void OnTransitioning()
        {
            IsBackButtonAllowed = false;
        }

        public void OnDisallowedPages()
        {
            IsBackButtonAllowed = false;
        }

        public override object InitializeLifetimeService()
        {
            // This is to prevent leasing. Returning null means the object's lease
            // never times out.
            return null;
        }
    }
}
