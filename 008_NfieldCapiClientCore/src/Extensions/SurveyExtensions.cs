/*
 * Extension methods on Survey find the latest successful sync for the current interviewer, test
 * survey type features and settings, and check for a PDF instructions file. The survey type is
 * read from the survey's settings. A missing or empty type setting counts as Basic.
 */
using System.IO;
using System.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Extensions
{
    public static class SurveyExtensions
    {
        public static SyncHistory GetLastFullSync(this Survey survey, ISyncHistoryRepository syncHistoryRepository)
        {
            Ensure.ArgumentNotNull(survey, "survey");
            Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");

            // A full sync recorded without a SurveyId also counts for this survey. Only successful
            // entries for the current interviewer qualify. The latest LastSynchronization wins,
            // and the result is null when none match.
            var lastSynchronization = syncHistoryRepository.SyncHistory
                .Where(h => h.SyncType == SyncType.Full)
                .Where(h => h.SurveyId == survey.SurveyId || string.IsNullOrEmpty(h.SurveyId))
                .Where(h => h.Successful)
                .Where(h => h.InterviewerId == CurrentUser.Current.InterviewerId)
                .OrderByDescending(h => h.LastSynchronization)
                .FirstOrDefault();

            return lastSynchronization;
        }

        public static SyncHistory GetLastPartialSync(this Survey survey, ISyncHistoryRepository syncHistoryRepository)
        {
            Ensure.ArgumentNotNull(survey, "survey");
            Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");

            // Unlike the full sync, a partial sync must name this survey exactly.
            var lastSynchronization = syncHistoryRepository.SyncHistory
                .Where(h => h.SyncType == SyncType.Partial)
                .Where(h => h.SurveyId == survey.SurveyId)
                .Where(h => h.Successful)
                .Where(h => h.InterviewerId == CurrentUser.Current.InterviewerId)
                .OrderByDescending(h => h.LastSynchronization)
                .FirstOrDefault();

            return lastSynchronization;
        }

        public static bool CheckIfInstructionsFileExists(this Survey survey, IPathProvider pathProvider, IFileHelper fileHelper)
        {
            Ensure.ArgumentNotNull(survey, "survey");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileHelper, "fileHelper");

            // The file check runs only for sampling-points surveys. The expected file is
            // SurveyInstructionsPath combined with the SurveyId plus ".pdf".
            return survey.IsSamplingPointsSurvey() && fileHelper.Exists(Path.Combine(pathProvider.SurveyInstructionsPath, survey.SurveyId + ".pdf"));
        }

        public static bool IsSamplingPointsSurvey(this Survey survey)
        {
            Ensure.ArgumentNotNull(survey, "survey");
            return survey.SurveyType().HasFeatures(SurveyFeatures.SamplingPoints);
        }

        public static bool IsAddressesSurvey(this Survey survey)
        {
            Ensure.ArgumentNotNull(survey, "survey");
            return survey.SurveyType().HasFeatures(SurveyFeatures.Addresses);
        }

        public static SurveyType SurveyType(this Survey survey)
        {
            Ensure.ArgumentNotNull(survey, "survey");
            var value = survey.Settings.GetSettingValue<string>((string)SurveySettingDefinition.SurveyType);
            // Enum.Parse is case-sensitive and throws for a name that is not a SurveyType member.
            return string.IsNullOrEmpty(value) ? TordeRia.Nfield.SurveyType.Basic : (SurveyType)System.Enum.Parse(typeof(SurveyType), value);
        }

        public static bool AutoSyncIsEnabled(this Survey survey)
        {
            Ensure.ArgumentNotNull(survey, "survey");
            // A missing or unconvertible setting reads as false, because GetSettingValue falls
            // back to default(bool).
            return survey.Settings.GetSettingValue<bool>((string)SurveySettingDefinition.SurveyAutomaticSynchronization);
        }
    }
}
