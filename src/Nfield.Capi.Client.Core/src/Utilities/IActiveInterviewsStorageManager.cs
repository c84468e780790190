/*
 * Tracks active interviews as survey and interview id pairs: add a pair, remove it, or check
 * whether it is held.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IActiveInterviewsStorageManager
    {
        void Add(string surveyId, string interviewId);

        void Remove(string surveyId, string interviewId);

        bool Contains(string surveyId, string interviewId);
    }
}
