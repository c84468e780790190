/*
 * Builds interview objects from the engine's own factory. A new interview is filled in,
 * initialized and marked active before it is returned. A continuation only gets its domain, survey
 * and id and is returned without initialization.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IInterviewFactory))]
    internal class InterviewFactory : IInterviewFactory
    {
        private readonly IEngine _engine;

        public InterviewFactory(IEngine engine)
        {
            Ensure.ArgumentNotNull(engine, "engine");

            _engine = engine;
        }

        /// <summary>
        /// The engine's interview is set up in a fixed order: first the properties are set, then it
        /// is initialized, then it is activated.
        /// </summary>
        public async Task<IInterview> CreateNewAsync(string domainId, ISurvey survey, SurveyLinkType interviewType, string interviewId, string interviewerId)
        {
            var interview = _engine.InterviewFactory.CreateInterview();
            
            interview.DomainId = domainId;
            interview.Survey = survey;
            interview.InterviewType = interviewType;
            interview.InterviewId = interviewId;
            interview.InterviewerId = interviewerId;

            // Because of ConfigureAwait(false), SetActive may run on a thread-pool thread rather
            // than the caller's context.
            await interview.InitializeAsync(CancellationToken.None).ConfigureAwait(false);
            interview.SetActive();

            return interview;
        }

        /// <summary>
        /// Unlike CreateNewAsync, this leaves InterviewType and InterviewerId unset and neither
        /// initializes nor activates the interview.
        /// </summary>
        public IInterview CreateContinuation(string domainId, ISurvey survey, string interviewId)
        {
            IInterview interview = _engine.InterviewFactory.CreateInterview();

            interview.DomainId = domainId;
            interview.Survey = survey;
            interview.InterviewId = interviewId;

            return interview;
        }
    }
}
