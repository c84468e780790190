/*
 * Loads surveys from files under the root path and caches one loading task per survey id.
 * Freshness is decided by the text of the survey's .qck.md5 file, which is read on every call.
 * When that text differs from the text stored with the cached task, a new load is started. A load
 * resolves an ISurvey for the id and adds the .qck bytes. It then calls Load and applies the
 * translations and the orientation setting from the repositories. The cache lives in this
 * instance, and both dictionaries are changed only under the same lock.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Nfield;
using TordeRia.Nfield.InterviewEngine;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using ILogger = Serilog.ILogger;
using InterviewOrientation = TordeRia.Nfield.InterviewEngine.InterviewOrientation;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(ISurveyRegistry), Behavior = BindingBehavior.Transient)]
    internal class SurveyRegistry : ISurveyRegistry
    {
        private readonly IDependencyResolver _dependencyResolver;
        private readonly ILogger _log;
        private readonly IPathProvider _pathProvider;
        private readonly ISurveyTranslationsRepository _surveyTranslationsRepository;
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        /// <summary>
        /// Holds the task rather than the survey, so concurrent callers for one id share a single
        /// load that is still running.
        /// </summary>
        private readonly IDictionary<string, Task<ISurvey>> _loadedSurveys = new Dictionary<string, Task<ISurvey>>();
        /// <summary>
        /// Holds the md5 text that was read when the matching task in _loadedSurveys was created.
        /// Keys are always added to both dictionaries together.
        /// </summary>
        private readonly IDictionary<string, string> _loadedSurveyMd5 = new Dictionary<string, string>(); 

        public SurveyRegistry(ILogger log, IDependencyResolver dependencyResolver, IPathProvider pathProvider, ISurveyTranslationsRepository surveyTranslationsRepository, ISurveySettingsRepository surveySettingsRepository)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(surveyTranslationsRepository, "surveyTranslationsRepository");
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");

            _log = log.ForContext(GetType());
            _dependencyResolver = dependencyResolver;
            _pathProvider = pathProvider;
            _surveyTranslationsRepository = surveyTranslationsRepository;
            _surveySettingsRepository = surveySettingsRepository;
        }

        public Task<ISurvey> GetSurveyAsync(string surveyId, long eTag, CancellationToken cancellationToken)
        {
            // eTag and the token play no part in loading. Only the md5 file decides whether a
            // cached survey is reused.
            Unused.Parameters(eTag, cancellationToken);
            _log.WithCustomProperty("surveyId", surveyId).Debug("Get Survey (async)");

            Task<ISurvey> survey;
            lock (_loadedSurveys)
            {
                var md5 = DetermineSurveyMd5(surveyId);
                // The || short-circuits, so the md5 dictionary is only indexed once the id is
                // known to be cached. This avoids a KeyNotFoundException on the first request.
                if (!_loadedSurveys.ContainsKey(surveyId) || _loadedSurveyMd5[surveyId] != md5)
                {
                    // CreateAndLoadSurvey returns at once with a started task, so the lock covers
                    // only the md5 read and the cache update, not the load itself.
                    _loadedSurveys[surveyId] = CreateAndLoadSurvey(surveyId);
                    _loadedSurveyMd5[surveyId] = md5;
                }

                survey = _loadedSurveys[surveyId];
            }

            _log.WithCustomProperty("surveyId", surveyId).Debug("Got Survey (async)");

            return survey;
        }

        private string DetermineSurveyMd5(string surveyId)
        {
            // The whole file is returned as raw text, and it is compared ordinally. Any change,
            // even a trailing newline, forces a reload. A missing md5 file makes File.OpenText
            // throw inside the lock.
            using (var reader = File.OpenText(Path.Combine(_pathProvider.RootPath, surveyId + ".qck.md5")))
                return reader.ReadToEnd();
        }

        private Task<ISurvey> CreateAndLoadSurvey(string surveyId)
        {
            // The load runs on the thread pool. Any exception surfaces when the returned task is
            // awaited, not from GetSurveyAsync.
            return Task.Run(() => {
                _log.WithCustomProperty("surveyId", surveyId).Debug("Loading survey");
                var survey = _dependencyResolver.ResolveWithInjectedArgument<ISurvey>("surveyId", surveyId);
                _log.WithCustomProperty("surveyId", surveyId).Debug("Created survey");

                var quickCode = LoadQuickCodeFromSdCard(surveyId);
                survey.AddQuickCode(quickCode);
                // Load runs after the quick code is added. Translations and orientation are
                // applied only after it returns.
                survey.Load();
                LoadTranslationsFromDatabase(survey);
                survey.DefaultOrientation = LoadOrientationFromDatabase(surveyId);
                _log.WithCustomProperty("surveyId", surveyId).Debug("Loaded survey");

                return survey;
            });
        }

        private byte[] LoadQuickCodeFromSdCard(string surveyId)
        {
            _log.Debug("Loading Quickcode");

            using (var file = File.OpenRead(Path.Combine(_pathProvider.RootPath, surveyId + ".qck")))
            {
                // The buffer is sized to the full file length, and the whole array is returned.
                // bytesRead from the single Read call is only logged.
                var bytes = new byte[file.Length];
                _log.Debug("Wait for Quickcode to load");
                var bytesRead = file.Read(bytes, 0, bytes.Length);
                _log.WithCustomProperty("bytesRead", bytesRead).Debug("Loaded Quickcode");

                return bytes;
            }
        }

        private void LoadTranslationsFromDatabase(ISurvey survey)
        {
            _log.WithCustomProperty("SurveyId", survey.Id).Debug("Loading translations for survey");

            // Each repository row becomes one AddTranslation call, keyed by language and
            // translation name.
            foreach (var translation in _surveyTranslationsRepository.GetSurveyTranslations(survey.Id))
            {
                _log.WithCustomObjectProperties(translation).Debug("Add translation");
                survey.AddTranslation(translation.LanguageName, translation.TranslationName, translation.TranslationText);
            }

            _log.WithCustomProperty("SurveyId", survey.Id).Debug("Loaded translations for survey", survey.Id);
        }

        private InterviewOrientation LoadOrientationFromDatabase(string surveyId)
        {
            // SingleOrDefault returns null when no setting has the orientation name and throws
            // InvalidOperationException when more than one does.
            var survetySetting = _surveySettingsRepository.GetSurveySettings(surveyId).SingleOrDefault(
                    s => s.Setting == SurveySettingDefinition.SurveyOrientation.Name);
            if (survetySetting != null)
            {
                // The match is exact and case-sensitive: "Landscape" gives Landscape and
                // "DeviceOrientation" gives Sensor. "landscape", any other value, or a missing
                // setting falls through to Portrait.
                switch (survetySetting.Value)
                {
                    case "Landscape":
                        return InterviewOrientation.Landscape;
                    case "DeviceOrientation":
                        return InterviewOrientation.Sensor;
                }
            }
            return InterviewOrientation.Portrait;
        }
    }
}
