/*
 * Tracks in memory which interview ids are active for each survey id, as a map from survey to a
 * list without duplicates. Remove drops a survey once its list is empty, so a key exists only
 * while it holds at least one interview.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof (IActiveInterviewsStorageManager), Behavior = BindingBehavior.Singleton)]
    internal class ActiveInterviewsStorageManager : IActiveInterviewsStorageManager
    {
        private readonly IDictionary<string, List<string>> _interviews = new Dictionary<string, List<string>>();

        public void Add(string surveyId, string interviewId)
        {
            if (!_interviews.ContainsKey(surveyId))
            {
                _interviews.Add(surveyId, new List<string>());
                _interviews[surveyId].Add(interviewId);
            }
            else
            {
                // Adding an id that is already present for the survey does nothing, so each id is
                // kept once per survey.
                if (!Contains(surveyId, interviewId))
                {
                    _interviews[surveyId].Add(interviewId);
                }
            }
        }

        public void Remove(string surveyId, string interviewId)
        {
            if (_interviews.ContainsKey(surveyId))
            {
                _interviews[surveyId].Remove(interviewId);

                // Without this step, empty lists would pile up for surveys that no longer have
                // active interviews.
                if (!_interviews[surveyId].Any())
                {
                    _interviews.Remove(surveyId);
                }
            }
        }

        public bool Contains(string surveyId, string interviewId)
            => _interviews.ContainsKey(surveyId) && _interviews[surveyId].Contains(interviewId);
    }
}
