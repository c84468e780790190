using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TordeRia.Nfield
{
    /// <summary>
    /// JSON carries the member name, e.g. "Advanced" rather than 27, so renaming a member breaks
    /// stored JSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SurveyType
    {
        [SurveyTypeAttribute(SurveyDomainSettings.RequireCapi)]
        Basic = 0,

        [SurveyTypeAttribute(SurveyDomainSettings.RequireCapi)]
        Advanced = 27,

        [SurveyTypeAttribute(SurveyDomainSettings.RequireCapi)]
        EuroBarometer = 47,

        /// <summary>
        /// Advanced's features with addresses, as the core's survey and sampling point view models
        /// build it.
        /// </summary>
        [SurveyTypeAttribute(SurveyDomainSettings.RequireCapi)]
        EuroBarometerAdvanced = 59,

        [SurveyTypeAttribute(SurveyDomainSettings.RequireCawi)]
        OnlineBasic = 64,
    }
}
