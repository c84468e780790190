/*
 * Derives a quota description from raw survey or sampling point data: a WorkPackage string plus a
 * QuotaType that starts as None. The survey constructor is internal, and QuotaItemFactory exposes
 * both paths.
 */
using System.Linq;
using TordeRia;
using TordeRia.Nfield;
using TordeRia.Json;

namespace Nfield.Capi.Client.Core.Business.Models
{
    public class QuotaItem
    {
        internal QuotaItem(ClientData.Survey rawData)
        {
            Ensure.ArgumentNotNull(rawData, "rawData");

            WorkPackage = rawData.WorkPackage;
            Type = QuotaType.None;

            // The type is JointTargets when the work package is non-empty and the QuotaTargetType
            // setting exactly equals (ordinal) the joint-quota name. Any other setting value gives
            // WorkPackages. With no setting, or an empty work package, the type stays None.
            if (!string.IsNullOrEmpty(WorkPackage))
            {
                var surveySetting =
                    rawData.Settings.FirstOrDefault(
                        s => s.Setting.Equals(SurveySettingDefinition.QuotaTargetType, System.StringComparison.Ordinal));

                if (surveySetting != null)
                {
                    Type = SurveySettingDefinition.QuotaTargetTypeJointQuota.Name.Equals(surveySetting.Value,
                        System.StringComparison.Ordinal) ? QuotaType.JointTargets : QuotaType.WorkPackages;
                }
            }
        }

        public QuotaItem(ClientData.SamplingPoint rawData, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(rawData, "rawData");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            
            // Here WorkPackage is the sampling point's Quota serialized to JSON, and a Target
            // value alone decides JointTargets.
            WorkPackage = jsonConverter.SerializeObject(rawData.Quota, true);
            Type = QuotaType.None;

            if (rawData.Quota.Target.HasValue)
            {
                Type = QuotaType.JointTargets;
            }
        }

        public string WorkPackage { get; }
        public QuotaType Type { get; }
    }
}
