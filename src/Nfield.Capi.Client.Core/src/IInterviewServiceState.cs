/*
 * Initializable state holding whether templates are loaded.
 */
namespace Nfield.Capi.Client.Core
{
    public interface IInterviewServiceState
    {
        void Initialize();
        bool TemplatesLoaded { get; set; }
    }
}
