/*
 * Builds a SurveyViewModel from a Survey's data.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Factories
{
    public interface ISurveyViewModelFactory
    {
        SurveyViewModel CreateSurveyViewModel(Survey surveyData);
    }
}
