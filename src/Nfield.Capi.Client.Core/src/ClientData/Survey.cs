/*
 * Serializable survey record whose survey type and quota type are not set directly but worked out
 * whenever Settings is assigned. QuotaType reads WorkPackage at that moment, so WorkPackage must
 * be set before Settings for the quota type to take it into account. Changing WorkPackage later
 * leaves QuotaType as it was.
 */
using System;
using System.Collections.Generic;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Extensions;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class Survey
    {
        private IEnumerable<SurveySettingModel> _settings;

        public Survey()
        {
            // The constructor fills the field directly, not through the Settings setter, so
            // SurveyType and QuotaType keep their defaults until Settings is first assigned.
            _settings = new List<SurveySettingModel>();
            Translations = new List<SurveyTranslationModel>();
        }

        public string SurveyId { get; set; }
        public string InterviewerId { get; set; }        
        public string SurveyName { get; set; }
        public string WorkPackage { get; set; }
        public string WorkPackageDescription { get; set; }
        public string QuickCodeMD5 { get; set; }
        public bool IsLastSyncSuccessful { get; set; }
        public string QuickCodeAccessUrl { get; set; }
        public string InstructionsPdfMd5 { get; set; }
        public string InstructionsPdfAccessUrl { get; set; }
        public QuotaType QuotaType { get; private set; }
        public SurveyType SurveyType { get; internal set; }
        public IEnumerable<SurveySettingModel> Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                SurveyType = _settings.SurveyTypeFromSettings();
                QuotaType = _settings.QuotaTypeFromSettings(WorkPackage);
            }
        }

        public IEnumerable<SurveyTranslationModel> Translations { get; set; }
        public int SuccessfulCount { get; set; }
        public int UnsuccessfulCount { get; set; }
        public int TestInterviews { get; set; }
        public int DroppedOutInterviews { get; set; }
    }
}
