/*
 * Declares an undo step that takes back a single int number.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IUndoRandomNumber
    {
        void UndoNumber(int number);
    }
}
