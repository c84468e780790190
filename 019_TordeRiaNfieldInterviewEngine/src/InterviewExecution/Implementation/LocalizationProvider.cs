/*
 * Returns buttons and error messages in the interview's current language. It passes the
 * definition, with the language from the variable helper, to the survey, which must implement
 * ILanguageLocalizationProvider. The survey and the helper are fetched from the attached context
 * on first use and cleared on Detach.
 */
#region

using System.ServiceModel;
using TordeRia.DependencyInjection;

#endregion

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal sealed class LocalizationProvider : ILocalizationProvider
    {
        private IVariableValuesHelper _variableValuesHelper;
        private ISurvey _survey;
        internal IExecutionContext _executionContext;

        public void Attach(ExecutionContext owner)
        {
            _executionContext = owner;
        }

        public void Detach(ExecutionContext owner)
        {
            Unused.Parameter(owner);
            _executionContext = null;
            _survey = null;
            _variableValuesHelper = null;
        }

        public Button GetLocalizedButton(ButtonDefinition button)
        {
            // The explicit cast throws InvalidCastException if the survey does not implement
            // ILanguageLocalizationProvider.
            return ((ILanguageLocalizationProvider)Survey).GetLocalizedButton(button,
                VariableValuesHelper.CurrentLanguage);
        }

        public ErrorMessage GetLocalizedErrorMessage(ErrorMessageDefinition errorMessage)
        {
            return ((ILanguageLocalizationProvider)Survey).GetLocalizedErrorMessage(errorMessage,
                VariableValuesHelper.CurrentLanguage);
        }

        private IVariableValuesHelper VariableValuesHelper
        {
            get 
            {
                // Only the helper is cached; CurrentLanguage is read on each call, so a language
                // change applies to the next lookup.
                return _variableValuesHelper ?? (_variableValuesHelper = _executionContext.GetExtension<IVariableValuesHelper>());
            }
        }

        private ISurvey Survey
        {
            get { return _survey ?? (_survey = _executionContext.Survey); }
        }
    }
}
