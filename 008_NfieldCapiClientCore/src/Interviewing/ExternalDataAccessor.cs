/*
 * Answers every external data request with an empty data set, whatever domain, survey, respondent
 * or query is passed in.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System.Linq;
    using System.Collections.Generic;

    using Repositories;
    using Model;

    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine;

    [Binding(typeof(IExternalDataAccessor), Behavior = BindingBehavior.Singleton)]
    internal class ExternalDataAccessor : IExternalDataAccessor
    {
        public IExternalData GetData(string domainId, string surveyId, string respondentKey, string userQuery)
        {
            return new EmptyExternalData();
        }

        /// <summary>
        /// Reports zero rows, and GetColumn returns an empty sequence for any index, including
        /// negative or out-of-range ones, without throwing.
        /// </summary>
        private class EmptyExternalData : IExternalData
        {
            public int Count
            {
                get { return 0; }
            }

            public IEnumerable<string> GetColumn(int index)
            {
                return Enumerable.Empty<string>();
            }
        }
    }
}
