/*
 * Serializable record of one named setting and its string value for a survey within a domain.
 */
namespace Nfield.Capi.Client.Core.ClientData
{
    using System;

    [Serializable]
    public class SurveySettings
    {
        public string DomainId { get; set; }

        public string SurveyId { get; set; }

        public string Setting { get; set; }

        public string Value { get; set; }
    }
}
