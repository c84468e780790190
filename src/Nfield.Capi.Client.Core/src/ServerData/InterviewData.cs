/*
 * Carries one interview's transfer record: test, count and data flags, a numeric reason,
 * identifiers, quota levels, open and closed data as strings, and a paradata dictionary of JSON
 * tokens keyed by name.
 */
namespace Nfield.Capi.Client.Core.ServerData
{
    using System.Collections.Generic;

    using Newtonsoft.Json.Linq;

    public class InterviewData
    {
        public InterviewData()
        {
            // Starts empty so callers can add paradata entries without a null check; the private
            // setter keeps this dictionary instance from being replaced outside the class.
            this.ParaData = new Dictionary<string, JToken>();
        }

        public bool HasCounts { get; set; }

        public bool HasData { get; set; }

        public bool IsTest { get; set; }

        public int Reason { get; set; }

        public string ClientInterviewerId { get; set; }

        public string InterviewId { get; set; }

        public string QuotaLevels { get; set; }

        public string OpenData { get; set; }

        public string ClosedData { get; set; }

        public IDictionary<string, JToken> ParaData { get; private set; }
    }
}
