/*
 * Creates interviews from the engine's own interview factory. New interviews get their full
 * identity, interview type and interviewer, and are then initialized and made active.
 * Continuations get only domain, survey and interview id, and are left neither initialized nor
 * active.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield;
    using TordeRia.Nfield.InterviewEngine;

    [Binding(typeof(IInterviewFactory))]
    internal class InterviewFactory : IInterviewFactory
    {
        private readonly IEngine _engine;

        public InterviewFactory(IEngine engine)
        {
            Ensure.ArgumentNotNull(engine, "engine");
            this._engine = engine;
        }

        public IInterview CreateNew(string domainId, ISurvey survey, SurveyLinkType interviewType, string interviewId, string interviewerId)
        {
            var interview = this._engine.InterviewFactory.CreateInterview();
            interview.DomainId = domainId;
            interview.Survey = survey;
            interview.InterviewType = interviewType;
            interview.InterviewId = interviewId;

            interview.InterviewerId = interviewerId;
            // Initialize and SetActive run only after every property above is assigned, so they
            // see the complete identity.
            interview.Initialize();
            interview.SetActive();

            return interview;
        }

        public IInterview CreateContinuation(string domainId, ISurvey survey, string interviewId)
        {
            // The interview type and interviewer id are left unset here. Only CreateNew assigns
            // them.
            var interview = this._engine.InterviewFactory.CreateInterview();
            interview.DomainId = domainId;
            interview.Survey = survey;
            interview.InterviewId = interviewId;

            return interview;
        }
    }
}
