/*
 * Process-wide single instance holding the user template, user theme and domain id. It is created
 * on first access, and the interview runner sets DomainId whenever an interview starts.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    public class InterviewContextData
    {
        private static InterviewContextData _instance;

        public static InterviewContextData Instance
        {
            get { return _instance ?? (_instance = new InterviewContextData()); }
        }

        private InterviewContextData()
        {

        }

        public string UserTemplate { get; set; }

        public string UserTheme { get; set; }
        public string DomainId { get; set; }
    }
}
