/*
 * Declares the cursor over interview blocks: the current position item and screen count, moves
 * forward, back, back to a numbered question's screen and to the beginning from resume data, plus
 * undo and the current repeat.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IPosition
    {
        bool HasPrevious { get; }
        bool HasPreviousQuestion(int questionNumber);
        int CurrentScreenCount { get; set; }
        PositionItem Current { get; set; }
        void Undo();
        IBlock MoveToPrevious();
        IBlock MoveToPreviousScreen(int questionNumber);
        IBlock MoveToNext();
        void MoveToBeginning(IResumeData resumeData);
        IExecutingBlock CurrentRepeat { get; set; }
    }
}
