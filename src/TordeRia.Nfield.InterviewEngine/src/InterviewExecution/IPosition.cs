/*
 * The navigation position within a questionnaire: the current PositionItem and screen count,
 * whether a previous position exists, moving back, to the next block or to the beginning, and undo
 * and history clearing. Its initialization can be bound to a given questionnaire.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Threading;
using System.Threading.Tasks;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IPosition
    {
        Task InitializeAsync(CancellationToken cancellationToken);
        /// <summary>
        /// This overload takes the questionnaire explicitly; the other overload leaves it to the
        /// implementation.
        /// </summary>
        Task InitializeAsync(IQuestionnaire questionnaire, CancellationToken cancellationToken);

        bool HasPrevious { get; }
        bool HasPreviousQuestion(int questionNumber);

        int CurrentScreenCount { get; set; }
        PositionItem Current { get; }
        Task SetCurrentAsync(PositionItem position, CancellationToken cancellationToken);

        void Undo();
        /// <summary>
        /// Moving back is asynchronous and returns the block reached, either one step back or to
        /// the screen of a given question.
        /// </summary>
        Task<IBlock> MoveToPreviousAsync(CancellationToken cancellationToken);
        Task<IBlock> MoveToPreviousScreenAsync(int questionNumber, CancellationToken cancellationToken);
        /// <summary>
        /// Moving forward is synchronous and returns the next IBlock.
        /// </summary>
        IBlock MoveToNext();
        /// <summary>
        /// Moving to the beginning takes IResumeData, so a restart can account for resumed data.
        /// </summary>
        Task MoveToBeginningAsync(IResumeData resumeData, CancellationToken cancellationToken);
        IExecutingBlock CurrentRepeat { get; set; }
        bool MovingToBeginning { get; }
        bool TreatAsNewInstance { get; set; }
        void ClearHistory();
    }
}
