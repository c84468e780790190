/*
 * Switches the app between default, interview, transitioning and disallowed-page modes.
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
