/*
 * Builds a survey view model from a Survey data object.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Factories
{
    public interface ISurveyViewModelFactory
    {
        SurveyViewModel CreateSurveyViewModel( Survey surveyData );
    }
}
