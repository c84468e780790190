/*
 * Contract for switching the soft input mode between adjust-resize and adjust-pan.
 */
namespace Nfield.Capi.Client.Core.Providers
{
    public interface ISoftInputModeProvider
    {
        void SetSoftInputModeToAdjustResize();

        void SetSoftInputModeToAdjustPan();
    }
}
