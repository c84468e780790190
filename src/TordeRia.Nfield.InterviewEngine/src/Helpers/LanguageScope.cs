/*
 * Switches the context's current language for a scope: the constructor records the previous
 * language and forces the given one (null by default), and disposing restores the recorded value.
 */
using System;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Helpers
{
    internal class LanguageScope : DisposableObject
    {
        private readonly Action _resetLanguage;

        internal LanguageScope(IExecutionContext context, string language = null)
        {
            var valueHelper = context.GetExtension<IVariableValuesHelper>();
            var previousLanguage = valueHelper.CurrentLanguage;

            this._resetLanguage = () => valueHelper.ForceCurrentLanguage(previousLanguage);
            valueHelper.ForceCurrentLanguage(language);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This runs only on explicit disposal, so a scope left undisposed keeps the forced
                // language.
                _resetLanguage();
            }

            base.Dispose(disposing);
        }
    }
}
