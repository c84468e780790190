/*
 * Creates interviews by having the dependency resolver build an IInterview from named arguments:
 * the survey, a respondent key and an interviewer id, plus, in the two id-based methods, all
 * registered interview extensions. The survey is looked up either by survey id or by start id. The
 * start-id variant also stores the start id on the interview, and a further variant sets the URL
 * language on top of it. The unused identity value is passed as an empty string, except that the
 * language variant passes a null respondent key.
 */
using System.Collections.Generic;
using System.ServiceModel;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine
{
    [Binding(typeof(IInterviewFactory))]
    internal class InterviewFactory : IInterviewFactory
    {
        readonly IDependencyResolver _dependencyResolver;
        readonly ISurveyRegistry _surveyRegistry;
        public InterviewFactory(IDependencyResolver dependencyResolver,
                                ISurveyRegistry surveyRegistry)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(surveyRegistry, "surveyRegistry");
            _dependencyResolver = dependencyResolver;
            _surveyRegistry = surveyRegistry;
        }

        public virtual IInterview CreateInterview(string surveyId, string respondentKey)
        {
            // The keys name the arguments injected into the resolved IInterview, so they have to
            // match what that implementation receives.
            var createInterview = new Dictionary<string, object>
            {
                {"extensions", _dependencyResolver.ResolveAll<IExtension<IInterview>>()},
                {"survey", _surveyRegistry.GetSurvey(surveyId, true)},
                {"respondentKey", respondentKey},
                {"interviewerId", string.Empty},
            };
            var interview = _dependencyResolver.ResolveWithInjectedArguments<IInterview>(createInterview);
            return interview;
        }

        /// <summary>
        /// Interviewer counterpart of CreateInterview: the interviewer id is set and the respondent
        /// key is empty; unlike the other methods it is not virtual.
        /// </summary>
        public IInterview CreateInterviewForInterviewer(string surveyId, string interviewerId)
        {
            var createInterview = new Dictionary<string, object>
            {
                {"extensions", _dependencyResolver.ResolveAll<IExtension<IInterview>>()},
                {"survey", _surveyRegistry.GetSurvey(surveyId, true)},
                {"interviewerId", interviewerId},
                {"respondentKey", string.Empty}
            };

            var interview = _dependencyResolver.ResolveWithInjectedArguments<IInterview>(createInterview);

            return interview;
        }


        public virtual IInterview CreateInterviewFromStartId(string startId, string respondentKey)
        {
            // This dictionary supplies no extensions entry, unlike the two id-based methods, and
            // the survey comes from the start id.
            var createInterview = new Dictionary<string, object>
            {
                {"survey", _surveyRegistry.GetSurveyFromStartId(startId)},
                {"respondentKey", respondentKey},
                {"interviewerId", string.Empty},
            };
            var interview = _dependencyResolver.ResolveWithInjectedArguments<IInterview>(createInterview);
            // Set after resolution, because the start id is not among the injected arguments.
            interview.StartId = startId;
            return interview;
        }

        public virtual IInterview CreateInterviewFromStartIdAndLanguage(string startId, string language)
        {
            // Only startId is checked here; language is passed on without any check.
            Ensure.ArgumentNotNullOrEmptyString(startId, "startId");
            // Delegates with a null respondent key, then sets the URL language on the interview it
            // returns.
            var interview = CreateInterviewFromStartId(startId, null);
            interview.UrlLanguage = language;
            return interview;
        }
    }
}
