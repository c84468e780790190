/*
 * Declares reloading styles for a given current block.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IStylesLoader
    {
        void ReloadStyles(IBlock currentBlock);
    }
}
