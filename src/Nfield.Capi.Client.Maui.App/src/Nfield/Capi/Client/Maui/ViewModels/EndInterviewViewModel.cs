using Nfield.Capi.Client.Maui.App.Resources;

namespace Nfield.Capi.Client.Maui.ViewModels;

/// <summary>
/// Backs the page shown while an ended interview is processed; it only carries the busy state and
/// the text of the overlay until the next page opens.
/// </summary>
public class EndInterviewViewModel : BaseViewModel
{
    public EndInterviewViewModel()
    {
        LoadingText = StringResources.stopping_interview_loading;
    }
}
