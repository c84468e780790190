/*
 * Builds a SurveyDetailsViewModel from a Survey; ISurveyViewModelFactory builds a SurveyViewModel
 * from the same input.
 */
namespace Nfield.Capi.Client.Core.Factories
{
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Model;

    public interface ISurveyDetailsViewModelFactory
    {
        SurveyDetailsViewModel CreateSurveyDetailsViewModel(Survey surveyData);
    }
}
