/*
 * Describes one position of an interview: a block, its screen id and the change history into which
 * writes made there are recorded. It also holds the names of the standard interview data items.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal class PositionItem
    {
        /// <summary>
        /// Each item creates its own history, so changes are kept per position.
        /// </summary>
        readonly IChangeHistory _changeHistory = new ChangeHistory();
        public IBlock Block { get; set; }
        public string ScreenId { get; set; }
        /// <summary>
        /// Virtual, so a subclass can supply a different history.
        /// </summary>
        public virtual IChangeHistory ChangeHistory { get { return _changeHistory; } }
    }

    /// <summary>
    /// Constant names of the standard data items kept for each interview, such as its id, start
    /// time, duration and screen count.
    /// </summary>
    internal class StandardDataItems
    {
        public const string InterviewId = "InterviewId";
        public const string InterviewSubSurvey = "InterviewSubSurvey";
        public const string InterviewStartTime = "InterviewStartTime";
        public const string InterviewDuration = "InterviewDuration";
        public const string InterviewScreenCount = "InterviewScreenCount";
        public const string InterviewerId = "InterviewerId";
    }
}
