/*
 * Tracks screen history order and request hashes, so a repeated request can be recognized as a
 * refresh.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface INavigationHistory
    {
        int CurrentScreenHistoryOrder { get; }
        bool IsCurrentScreen(int historyOrder);
        int NextHistoryOrder { get; }

        bool IsRefresh(int requestHash);
        void StoreLastRequestHash(int requestHash);
    }
}
