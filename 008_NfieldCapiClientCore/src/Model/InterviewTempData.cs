/*
 * Interview data kept between steps, with Serialize turning the whole object into a byte array
 * through BinaryFormatter.
 */
namespace Nfield.Capi.Client.Core.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;

    using Nfield.Capi.Client.Core.ClientData;

    [Serializable]
    public class InterviewTempData
    {
        public IEnumerable<byte> ResumeData { get; set; }

        public string SurveyId { get; set; }

        public bool HasWorkPackage { get; set; }

        public string QuotaLevels { get; set; }

        public bool IsTest { get; set; }

        public string SamplingPointId { get; set; }

        public string AddressId { get; set; }

        public byte[] Serialize()
        {
            // BinaryFormatter needs the runtime type of every property value to be serializable,
            // so ResumeData must hold a serializable collection such as an array or list, not just
            // any IEnumerable.
            var formatter = new BinaryFormatter();
            using (var memStream = new MemoryStream())
            {
                formatter.Serialize(memStream, this);
                return memStream.ToArray();
            }
        }
    }
}
