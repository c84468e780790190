/*
 * Caches surveys by id as load tasks and reloads a survey when the text of its <id>.qck.md5 file
 * under the root path changes. GetSurveyAsync reads that file on every call, under a lock. On a
 * miss or a changed checksum it starts a background load. That load resolves a survey, adds the
 * <id>.qck bytes, loads it, then applies translations and orientation from the repositories.
 * Callers share the cached task, so concurrent requests for an unchanged survey wait on one load.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Nfield;
using TordeRia.Nfield.InterviewEngine;
using Serilog;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(ISurveyRegistry), Behavior = BindingBehavior.Singleton)]
    internal class SurveyRegistry : ISurveyRegistry
    {
        readonly IDependencyResolver _dependencyResolver;
        readonly Serilog.ILogger _log;
        readonly IPathProvider _pathProvider;
        readonly ISurveyTranslationsRepository _surveyTranslationsRepository;
        readonly ISurveysRepository _surveysRepository;
        /// <summary>
        /// Keyed by survey id. It is updated together with _loadedSurveyMd5 under the
        /// _loadedSurveys lock, so both hold the same keys.
        /// </summary>
        readonly IDictionary<string, Task<ISurvey>> _loadedSurveys;
        readonly IDictionary<string, string> _loadedSurveyMd5;

        public SurveyRegistry(Serilog.ILogger log, IDependencyResolver dependencyResolver, IPathProvider pathProvider, ISurveyTranslationsRepository surveyTranslationsRepository, ISurveysRepository surveysRepository)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(surveyTranslationsRepository, "surveyTranslationsRepository");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            _log = log.ForContext(GetType());
            _dependencyResolver = dependencyResolver;
            _pathProvider = pathProvider;
            _surveyTranslationsRepository = surveyTranslationsRepository;
            _surveysRepository = surveysRepository;
            _loadedSurveys = new Dictionary<string, Task<ISurvey>>();
            _loadedSurveyMd5 = new Dictionary<string, string>();
        }

        public Task<ISurvey> GetSurveyAsync(string surveyId, long eTag)
        {
            Unused.Parameter(eTag);

            _log.WithCustomProperty("SurveyId", surveyId).Debug("Get Survey (async)");
            Task<ISurvey> survey;
            // Reading the checksum inside the lock keeps compare-and-replace atomic. A missing md5
            // file throws here, synchronously, not inside the returned task.
            lock (_loadedSurveys)
            {
                var md5 = DetermineSurveyMd5(surveyId);
                // The || short-circuits, so _loadedSurveyMd5 is only indexed for ids already
                // cached. The checksum is compared as raw file text, so any change, whitespace
                // included, starts a reload.
                if (!_loadedSurveys.ContainsKey(surveyId) || _loadedSurveyMd5[surveyId] != md5)
                    {
                    // The task is stored before it completes. A load that fails stays cached as a
                    // faulted task until the checksum text changes.
                    _loadedSurveys[surveyId] = CreateAndLoadSurvey(surveyId);
                    _loadedSurveyMd5[surveyId] = md5;
                    }
                survey = _loadedSurveys[surveyId];
                }

            _log.WithCustomProperty("SurveyId", surveyId).Debug("Got Survey (async)");
            return survey;
        }

        private string DetermineSurveyMd5(string surveyId)
        {
            using (var sr = File.OpenText(Path.Combine(_pathProvider.RootPath, surveyId + ".qck.md5")))
            {
                return sr.ReadToEnd();
            }
        }
        Task<ISurvey> CreateAndLoadSurvey(string surveyId)
        {
            // Runs on a thread-pool task. The steps keep this order: the quick code is added
            // before Load, and translations and orientation are applied after it.
            return Task.Factory.StartNew(() =>
            {
                _log.WithCustomProperty("SurveyId", surveyId).Debug("Loading survey");
                // The id reaches the survey through the resolver as the injected argument named
                // surveyId.
                var survey = _dependencyResolver.ResolveWithInjectedArgument<ISurvey>("surveyId", surveyId);
                _log.WithCustomProperty("SurveyId", surveyId).Debug("Created survey");

                var quickCode = LoadQuickCodeFromSdCard(surveyId);
                survey.AddQuickCode(quickCode);
                survey.Load();
                LoadTranslationsFromDatabase(survey);

                survey.DefaultOrientation = LoadOrientationFromDatabase(surveyId);

                _log.WithCustomProperty("SurveyId", surveyId).Debug("Loaded survey");

                return survey;
            });
        }

        private byte[] LoadQuickCodeFromSdCard(string surveyId)
        {
            _log.Debug("Loading Quickcode");
            using (var fsSource = File.OpenRead(Path.Combine(_pathProvider.RootPath, surveyId + ".qck")))
            {
                // The buffer is sized from the stream length, so the whole file is meant to land
                // in one array.
                var data = new byte[fsSource.Length];
                _log.Debug("Wait for Quickcode to load");
                var numBytesRead = fsSource.Read(data, 0, data.Length);
                _log.WithCustomProperty("BytesRead", numBytesRead).Debug("Loaded Quickcode");
                return data;
            }
        }

        private void LoadTranslationsFromDatabase(ISurvey survey)
        {
            _log.WithCustomProperty("SurveyId", survey.Id).Debug("Loading translations for survey");
            foreach (var translation in _surveyTranslationsRepository.GetSurveyTranslations(survey.Id))
            {
                _log.WithCustomObjectProperties(translation).Debug("Add translation");
                survey.AddTranslation(translation.LanguageName, translation.TranslationName, translation.TranslationText);
            }

            _log.WithCustomProperty("SurveyId", survey.Id).Debug("Loaded translations for survey", survey.Id);
        }

        InterviewOrientation LoadOrientationFromDatabase(string surveyId)
        {
            // SingleOrDefault throws if more than one setting carries the orientation name, and
            // yields null when none does.
            var orientationSetting = _surveysRepository.GetSurveySettings(surveyId).SingleOrDefault(s => s.Setting == SurveySettingDefinition.SurveyOrientation.Name);

            if (orientationSetting != null)
            {
                // Matching is exact and case-sensitive. Any other value, like a missing setting,
                // falls through to Portrait.
                switch (orientationSetting.Value)
                {
                    case "Landscape":
                        return InterviewOrientation.Landscape;
                    case "DeviceOrientation":
                        return InterviewOrientation.DeviceOrientation;
                }
            }

            return InterviewOrientation.Portrait;
        }
    }
}
