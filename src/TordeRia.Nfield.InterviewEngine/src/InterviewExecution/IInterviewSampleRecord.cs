/*
 * A sample record for one interview, with its number, language and key/value record, also exposed
 * with multi-variables expanded. It can be initialized from storage or from given values, and it
 * can update the sample variables.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewSampleRecord
    {
        int InterviewNumber { get; }
        IEnumerable<KeyValuePair<string, string>> Record { get; }
        IEnumerable<KeyValuePair<string, string>> RecordWithExpandedMultiVariables { get; }
        string Language { get; }
        Task InitializeAsync(CancellationToken cancellationToken);
        /// <summary>
        /// This synchronous overload initializes from supplied values instead of loading
        /// asynchronously.
        /// </summary>
        void Initialize(IEnumerable<KeyValuePair<string, string>> sampleRecordValues);
        Task UpdateAsync(CancellationToken cancellationToken);
        void UpdateSampleVariables();
        void InitializeVariables(string language);
    }
}
