/*
 * Exposes a raw survey for display, passing most properties straight through to the stored record
 * and adding sync info, an aggregated appointment date and a blocked flag. rawData is stored
 * without a null check and is read on every pass-through access.
 */
using System;
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using TordeRia;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Business.Models
{
    public class SurveyItem
    {
        private readonly Survey _rawData;
        private List<SurveySettingModel> _settings;

        public string SurveyId
        {
            get { return _rawData.SurveyId; }
        }

        public string SurveyName
        {
            get { return _rawData.SurveyName; }
        }

        public QuotaType QuotaType
        {
            get { return _rawData.QuotaType; }
        }

        public SurveyType SurveyType
        {
            get { return _rawData.SurveyType; }
        }

        public string WorkPackage
        {
            get { return _rawData.WorkPackage; }
        }

        public string WorkPackageDescription
        {
            get { return _rawData.WorkPackageDescription; }
        }

        public string InstructionsPdf
        {
            get { return _rawData.InstructionsPdfAccessUrl; }
        }

        public IList<SurveySettingModel> Settings
        {
            get
            {
                // The raw settings are copied into a new list on first read, and that same list is
                // returned afterwards. Adding or removing items in it leaves the raw survey's
                // collection untouched, and later changes to the raw collection do not show up
                // here.
                return _settings ?? (_settings = new List<SurveySettingModel>(_rawData.Settings));
            }
        }

        public SyncInfo SyncInfo { get; internal set; }
        public DateTime? AggregatedAppointment { get; set; }
        public bool IsBlocked { get; set; }

        public SurveyItem(Survey rawData)
        {
            _rawData = rawData;
        }
    }
}
