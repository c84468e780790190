/*
 * Carries one interview's flags, identifiers, quota levels and open and closed answer data as
 * plain properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.ServerData
{
    public class InterviewData
    {

        public InterviewData()
        {
            ParaData = new Dictionary<string, JToken>();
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

        /// <summary>
        /// The constructor creates this map empty, and callers can add entries but cannot swap in
        /// another map.
        /// </summary>
        public IDictionary<string, JToken> ParaData { get; private set; }
    }
}
