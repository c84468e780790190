/*
 * Localizes button and error-message definitions by passing them to the execution context's survey
 * with the current language and interview type. The survey and the variable-values helper are
 * fetched lazily on first use and cached until Detach clears them, so a later attach fetches them
 * again.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class LocalizationProvider : ExecutionContextExtensionBase<ILocalizationProvider>, ILocalizationProvider
    {
        private IVariableValuesHelper _variableValuesHelper;
        private ISurvey _survey;

        public override void Detach(IExecutionContext owner)
        {
            base.Detach(owner);

            _survey = null;
            _variableValuesHelper = null;
        }

        public Button GetLocalizedButton(ButtonDefinition button)
        {
            return this.Survey.GetLocalizedButton(button,
                this.VariableValuesHelper.CurrentLanguage, this.ExecutionContext.InterviewType);
        }

        public ErrorMessage GetLocalizedErrorMessage(ErrorMessageDefinition errorMessage)
        {
            return this.Survey.GetLocalizedErrorMessage(errorMessage,
                this.VariableValuesHelper.CurrentLanguage, this.ExecutionContext.InterviewType);
        }

        /// <summary>
        /// Only the helper is cached here; CurrentLanguage is read on every call, so each lookup
        /// uses the language current at that moment.
        /// </summary>
        private IVariableValuesHelper VariableValuesHelper => _variableValuesHelper ?? (_variableValuesHelper = this.ExecutionContext.GetExtension<IVariableValuesHelper>());

        private ISurvey Survey => _survey ?? (_survey = this.ExecutionContext.Survey);
    }
}
