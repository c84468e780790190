/*
 * Single-method contract that undoes numbers by a count of items to move.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IUndoRandomNumber
    {
        void UndoNumber(int nItemsToMove);
    }
}
