/*
 * Loads surveys for interviewing in background tasks and caches one Task per survey id, so a load
 * started early can be collected later. A load task points the current-interview repository at the
 * survey, resolves a new ISurvey, gives it the .qck quick-code file from the root path, calls
 * Load, then adds the translations read from the repository. LoadSurvey starts a load if none
 * exists for the id and then blocks on the task's result. Because the binding is a singleton, the
 * cache and both locks are shared by all callers.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using TordeRia.Nfield.InterviewEngine;
    using ClientData;
    using Repositories;
    using Utilities;

    [Binding(typeof(ISurveyLoader), Behavior = BindingBehavior.Singleton)]
    internal class SurveyLoader : ISurveyLoader
    {
        private readonly IActionsLog _log;
        private readonly IDependencyResolver _dependencyResolver;
        private readonly IPathProvider _pathProvider;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;

        /// <summary>
        /// Keyed by survey id; entries are never removed, so later LoadSurvey calls reuse the
        /// finished task. The dictionary also serves as the lock object that guards it.
        /// </summary>
        private readonly IDictionary<string, Task<ISurvey>> _loadedSurveys = new Dictionary<string, Task<ISurvey>>();

        /// <summary>
        /// Held by a load task from setting the repository's survey id until its translations are read.
        /// </summary>
        private readonly object _repositoryLock = new object();

        public SurveyLoader(
            IActionsLog log,
            IDependencyResolver dependencyResolver,
            IPathProvider pathProvider,
            ICurrentInterviewRepository currentInterviewRepository)
        {
            // Entries from this class are tagged with the class name.
            this._log = log.GetLogger(typeof(SurveyLoader).Name);
            this._dependencyResolver = dependencyResolver;
            this._pathProvider = pathProvider;
            _currentInterviewRepository = currentInterviewRepository;
        }

        public void StartLoadingSurvey(string surveyId)
        {
            lock (_loadedSurveys)
            {
                // Assigning through the indexer replaces any existing entry, so starting the same
                // id twice runs a second load and drops the reference to the first task.
                _loadedSurveys[surveyId] = Task<ISurvey>.Factory.StartNew(() =>
                {
                    // The repository's SurveyId is shared state, and this lock stops two loads
                    // from interleaving so the translations read later belong to the survey id set
                    // here.
                    lock (_repositoryLock)
                    {
                        _log.Debug("Loading Survey: " + surveyId);
                        _currentInterviewRepository.SurveyId = surveyId;

                        var survey = _dependencyResolver.Resolve<ISurvey>();
                        survey.Id = surveyId;
                        survey.DomainId = string.Empty;
                        _log.Debug("Loaded Survey: " + surveyId);

                        // The quick code is added before Load, and translations are added only
                        // after Load.
                        var quickCodeBytes = LoadQuickCodeFromSdCard(surveyId);

                        survey.AddQuickCode(quickCodeBytes);
                        survey.Load();

                        LoadTranslationsFromDatabase(survey);

                        _log.Debug("Loaded Quickcode & Translations for Survey: " + surveyId);

                        return survey;
                    }
                });
            }
        }

        public ISurvey LoadSurvey(string surveyId)
        {
            lock (_loadedSurveys)
            {
                // Checking and starting under one lock stops two callers from starting duplicate
                // loads for the same id; the nested lock in StartLoadingSurvey re-enters the lock
                // this thread already holds.
                if (!_loadedSurveys.ContainsKey(surveyId))
                {
                    // Try to load it then
                    StartLoadingSurvey(surveyId);
                }

                // Result blocks until the task finishes and rethrows a failure, such as a missing
                // file, wrapped in an AggregateException. Because the cache lock is held while
                // waiting, other calls to either public method wait too.
                return _loadedSurveys[surveyId].Result;
            }
        }

        private byte[] LoadQuickCodeFromSdCard(string surveyId)
        {
            // For survey id "abc" this reads RootPath/abc.qck; if the file is missing,
            // File.OpenRead throws and the load task faults.
            var fileName = Path.Combine(_pathProvider.RootPath, surveyId + ".qck");
            using (var file = File.OpenRead(fileName))
            {
                // The buffer is sized to the whole file, and a single Read call fills it.
                var bytes = new byte[file.Length];
                file.Read(bytes, 0, bytes.Length);
                return bytes;
            }
        }

        private void LoadTranslationsFromDatabase(ISurvey survey)
        {
            // The repository returns translations for whichever SurveyId was last set on it, which
            // inside the load task is this survey's id.
            IEnumerable<SurveyTranslations> translations = _currentInterviewRepository.SurveyTranslations;

            foreach (SurveyTranslations surveyTranslation in translations)
            {
                _log.Debug("Add translation {0} : {1} : {2}", surveyTranslation.LanguageName, surveyTranslation.TranslationName, surveyTranslation.TranslationText);
                survey.AddTranslation(surveyTranslation.LanguageName, surveyTranslation.TranslationName, surveyTranslation.TranslationText);
            }
        }
    }
}
