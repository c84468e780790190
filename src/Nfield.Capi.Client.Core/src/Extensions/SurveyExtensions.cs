/*
 * Query and conversion helpers for surveys. The sync helpers filter the sync-history repository to
 * the current interviewer and pick the entry with the latest LastSynchronization, or null when
 * none matches. The feature checks test the survey type's flags, and the instructions check
 * combines one of them with a file lookup. The settings readers derive the survey type and quota
 * type from a survey's setting list.
 */
using System;
using System.IO;
using System.Linq;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.Nfield;
using SyncType = TordeRia.Nfield.Capi.Interviewing.Service.Client.SyncType;

namespace Nfield.Capi.Client.Core.Extensions
{
    public static class SurveyExtensions
    {
        /// <summary>
        /// Only successful full syncs count. Entries with an empty SurveyId also match, so a full
        /// sync that is not tied to one survey counts for every survey.
        /// </summary>
        public static SyncHistory GetLastFullSync(
            this Survey survey,
            ISyncHistoryRepository syncHistoryRepository,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));
            Ensure.ArgumentNotNull(syncHistoryRepository, nameof(syncHistoryRepository));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
            
            return syncHistoryRepository
                .SyncHistory
                .Where(h => h.SyncType == SyncType.Full)
                .Where(h => h.SurveyId == survey.SurveyId || string.IsNullOrEmpty(h.SurveyId))
                .Where(h => h.SyncResult == SyncResultCode.OK)
                .Where(h => h.InterviewerId == currentUser.InterviewerId)
                .OrderByDescending(h => h.LastSynchronization)
                .FirstOrDefault();
        }

        /// <summary>
        /// Unlike the full-sync lookup, the SurveyId must match exactly, so entries without a
        /// survey id never count as partial syncs.
        /// </summary>
        public static SyncHistory GetLastPartialSync(
            this Survey survey,
            ISyncHistoryRepository syncHistoryRepository,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));
            Ensure.ArgumentNotNull(syncHistoryRepository, nameof(syncHistoryRepository));

            return syncHistoryRepository
                .SyncHistory
                .Where(h => h.SyncType == SyncType.Partial)
                .Where(h => h.SurveyId == survey.SurveyId)
                .Where(h => h.SyncResult == SyncResultCode.OK)
                .Where(h => h.InterviewerId == currentUser.InterviewerId) 
                .OrderByDescending(h => h.LastSynchronization)
                .FirstOrDefault();
        }

        /// <summary>
        /// No result filter is applied here, so a failed full or partial sync can be returned as
        /// the latest one.
        /// </summary>
        public static SyncHistory GetLastSync(
            this string surveyId,
            ISyncHistoryRepository syncHistoryRepository,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(surveyId, nameof(surveyId));
            Ensure.ArgumentNotNull(syncHistoryRepository, nameof(syncHistoryRepository));
            return syncHistoryRepository
                .SyncHistory
                .Where(h => h.SyncType == SyncType.Full || h.SyncType == SyncType.Partial)
                .Where(h => h.SurveyId == surveyId || string.IsNullOrEmpty(h.SurveyId))
                .Where(h => h.InterviewerId == currentUser.InterviewerId) 
                .OrderByDescending(h => h.LastSynchronization)
                .FirstOrDefault();
        }

        public static SyncHistory GetLastSync(
            this Survey survey,
            ISyncHistoryRepository syncHistoryRepository,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));
            Ensure.ArgumentNotNull(syncHistoryRepository, nameof(syncHistoryRepository));
            // Delegates to the string overload, so both overloads give the same result for the
            // same survey id.
            return GetLastSync(survey.SurveyId, syncHistoryRepository, currentUser);
        }

        public static bool CheckIfInstructionsFileExists(this Survey survey, IPathProvider pathProvider,
            IFileHelper fileHelper)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(fileHelper, nameof(fileHelper));
            // For a survey without sampling points this returns false without touching the file
            // system. Otherwise it looks for SurveyInstructionsPath combined with the survey id
            // plus ".pdf".
            return survey.IsSamplingPointsSurvey() &&
                fileHelper.Exists(Path.Combine(pathProvider.SurveyInstructionsPath, survey.SurveyId + ".pdf"));
        }

        public static bool IsSamplingPointsSurvey(this Survey survey)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));
            return survey.SurveyType.HasFeatures(SurveyFeatures.SamplingPoints);
        }

        public static bool IsAddressesSurvey(this Survey survey)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));
            return survey.SurveyType.HasFeatures(SurveyFeatures.Addresses);
        }

        public static SurveyType SurveyTypeFromSettings(this System.Collections.Generic.IEnumerable<SurveySettingModel> settings)
        {
            Ensure.ArgumentNotNull(settings, nameof(settings));
            var value = settings.GetSettingValue<string>(SurveySettingDefinition.SurveyType);
            if (string.IsNullOrEmpty(value))
            {
                // A missing or empty setting means Basic, the setting's default; an unknown name
                // makes Enum.Parse throw.
                return SurveyType.Basic;
            }
            return (SurveyType)Enum.Parse(typeof(SurveyType), value);
        }

        public static QuotaType QuotaTypeFromSettings(this System.Collections.Generic.IEnumerable<SurveySettingModel> settings, string workPackage)
        {            
            // None is kept when workPackage is empty, when there are no settings, or when no
            // QuotaTargetType setting exists.
            var type = QuotaType.None;

            if (!string.IsNullOrEmpty(workPackage) && settings.Any())
            {
                // The setting name is matched ignoring case, and only the first matching entry is
                // used.
                var setting = settings.FirstOrDefault(s => s.Setting.Equals(SurveySettingDefinition.QuotaTargetType, StringComparison.OrdinalIgnoreCase));
                if (setting != null)
                {
                    // A value equal to the joint-quota definition's name in any letter case gives
                    // JointTargets; any other value, including an empty one, gives WorkPackages.
                    type = SurveySettingDefinition.QuotaTargetTypeJointQuota.Name.Equals(setting.Value, StringComparison.OrdinalIgnoreCase) ? QuotaType.JointTargets : QuotaType.WorkPackages;
                }
            }
            return type;
        }
    }
}
