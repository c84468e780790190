/*
 * Contract for adding, removing and checking survey and interview id pairs in an active interview
 * store.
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
