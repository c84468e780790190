/*
 * State for starting or resuming an interview, implementing IInterviewStartContext.
 */
using Nfield.Capi.Client.Core.CommandParameters;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Nfield.Capi.Client.Core.Model
{
    [Serializable]
    public class InterviewTempData : IInterviewStartContext
    {
        public string InterviewId { get; set; }
        public IEnumerable<byte> ResumeData { get; set; }
        public string SurveyId { get; set; }
        public bool HasWorkPackage { get; set; }
        public string QuotaLevels { get; set; }
        public bool IsTest { get; set; }
        public string SamplingPointId { get; set; }
        public string AddressId { get; set; }
        public bool IsInterviewingResuming { get; set; }

        /// <summary>
        /// Serializes the whole object with BinaryFormatter, which needs the [Serializable]
        /// attribute above and a serializable runtime type behind ResumeData. The stream is
        /// disposed after ToArray copies its bytes.
        /// </summary>
        public byte[] Serialize()
        {
            var bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, this);
                return ms.ToArray();
            }
        }
    }
}
