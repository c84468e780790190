namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;
    using TordeRia.Nfield.InterviewEngine;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using TordeRia.Nfield.Interviewing.Contracts;

    /// <summary>
    /// Represents a Android local storage for the survey registry.
    /// </summary>
    [Binding(typeof(ISurveyRegistry), Behavior = BindingBehavior.Singleton)]
    internal class SurveyRegistry : ISurveyRegistry
    {
        /// <summary>
        /// The log.
        /// </summary>
        private readonly IActionsLog _log;
        private readonly ISurveyLoader _surveyLoader;

        /// <summary>
        /// Initializes a new instance of the <see cref="SurveyRegistry"/> class.
        /// </summary>
        /// <param name="log"> The log </param>
        /// <param name="surveyLoader">The <see cref="ISurveyLoader"/>.</param>
        public SurveyRegistry(IActionsLog log, ISurveyLoader surveyLoader)
        {
            TordeRia.Ensure.ArgumentNotNull(log, "log");
            TordeRia.Ensure.ArgumentNotNull(surveyLoader, "surveyLoader");

            this._surveyLoader = surveyLoader;
            this._log = log.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Gets the survey by the id.
        /// </summary>
        /// <param name="surveyId">The survey id.</param>
        /// <param name="loadFromCentral"> This parameter has been deprecated and is no longer used in the code  </param>
        /// <returns>
        /// The <see cref="ISurvey"/> instance.
        /// </returns>
        public ISurvey GetSurvey(string surveyId, bool loadFromCentral)
        {
            // loadFromCentral is ignored. Every call goes to the loader, and nothing is cached in
            // this registry.
            this._log.Debug("Getting Survey: " + surveyId);
            return this._surveyLoader.LoadSurvey(surveyId);
        }
               
        public ISurvey GetSurveyFromStartId(string startId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the survey using the specified survey id.
        /// </summary>
        /// <param name="surveyId">The survey id.</param>
        public void RemoveSurvey(string surveyId)
        {
            throw new NotSupportedException();
        }
    }
}
