/*
 * Stores the current interview's sample record as para data, leaving out the fixed columns named
 * by SampleRecordColumns. Each remaining field becomes an object with name and value properties.
 * These objects form a JSON array saved under the type SampleData.
 */
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    [Binding(typeof(IParaDataWriter), AllowMultipleBindings = true)]
    internal sealed class SampleVariablesParaDataWriter : ParaDataWriterBase
    {
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IEnumerable<string> _fixedSampleColumns;

        public SampleVariablesParaDataWriter(
            ICurrentInterviewRepository currentInterviewRepository,
            ISurveyParaDataRepository paraDataRepository)
            : base(paraDataRepository)
        {
            Ensure.ArgumentNotNull(currentInterviewRepository, nameof(currentInterviewRepository));
            _currentInterviewRepository = currentInterviewRepository;

            // Reads the value of each public field on SampleRecordColumns once, at construction,
            // and keeps its text as a fixed column name to skip.
            _fixedSampleColumns = typeof(SampleRecordColumns).GetFields().Select(p => p.GetValue(null).ToString()).ToList();
        }

        public override void WriteParaData(string surveyId, string interviewId)
        {
            var jData = new JArray();

            var sampleRecord = _currentInterviewRepository.GetSampleRecord();
           
            // A null or empty record writes nothing, not even an empty array.
            if (sampleRecord == null || !sampleRecord.Any())
            {
                return;
            }
            foreach (var item in sampleRecord)
            {
                // Matching against the fixed names is exact and case-sensitive, so a key that
                // differs only in case is written as sample data.
                if (item.Key != null && !_fixedSampleColumns.Contains(item.Key))
                {
                    var jItem = new JObject {new JProperty("name", item.Key), new JProperty("value", item.Value)};

                    jData.Add(jItem);
                }
            }
            WriteParaDataLine(surveyId, interviewId, "SampleData", jData);
        }
    }
}
