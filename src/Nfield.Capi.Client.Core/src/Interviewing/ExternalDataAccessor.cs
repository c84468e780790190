/*
 * Gives the interview engine an external-data source that never returns data. Every query ends at
 * once with an empty result object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IExternalDataAccessor), Behavior = BindingBehavior.Singleton)]
    internal class ExternalDataAccessor : IExternalDataAccessor
    {
        public Task<IExternalData> GetDataAsync(IInterviewContext interviewContext, string userQuery, CancellationToken cancellationToken)
        {
            // The context, query and token are ignored, and the result is an already completed
            // task, so no waiting takes place.
            return Task.FromResult((IExternalData)new EmptyExternalData());
        }

        /// <summary>
        /// ErrorCode keeps its default of 0 and Data stays null, because nothing assigns them.
        /// </summary>
        private class EmptyExternalData : IExternalData
        {
            public int ErrorCode { get; set; }

            IEnumerable<ExternalDataRow> IExternalData.Data { get; set; }
        }
    }
}
