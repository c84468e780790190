/*
 * Switches app state between default, interview, transitioning and disallowed pages, and reports
 * whether back is allowed.
 */
namespace Nfield.Capi.Client.Core
{
    public interface IStateManager
    {
        bool IsBackButtonAllowed { get; }
        void OnDefault();
        void OnInterview();
        void OnTransitioning();
        void OnDisallowedPages();
    }
}
