/*
 * Wraps a raw sampling point for display. Ids, name and description are read live from the raw
 * record, and the item adds the survey type, a resolved image path, sync info and a blocked flag.
 * The constructor checks all three arguments against null.
 */
using System.IO;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Business.Models
{
    public class SamplingPointItem
    {
        private readonly SamplingPoint _rawData;

        public string SurveyId
        {
            get { return _rawData.SurveyId; }
        }

        public SurveyType SurveyType { get; }

        public string SamplingPointId
        {
            get { return _rawData.SamplingPointId; }
        }

        public string Name
        {
            get { return _rawData.Name; }
        }

        public string Description
        {
            get { return _rawData.Description; }
        }

        public string ImagePath { get; }

        public SyncInfo SyncInfo { get; internal set; }

        public bool IsBlocked { get; set; }

        public SamplingPointItem(SamplingPoint rawData, SurveyType surveyType, string samplingPointImagePath)
        {
            Ensure.ArgumentNotNull(rawData, "rawData");
            Ensure.ArgumentNotNull(surveyType, "surveyType");
            Ensure.ArgumentNotNull(samplingPointImagePath, "samplingPointImagePath");

            _rawData = rawData;
            SurveyType = surveyType;
            // The path is base, then survey id, then image name: "img", "S1" and "a.png" give
            // img/S1/a.png with the platform separator. A null ImageName gives a null path.
            ImagePath = rawData.ImageName != null ? Path.Combine(samplingPointImagePath, rawData.SurveyId, rawData.ImageName) : null;
        }
    }
}
