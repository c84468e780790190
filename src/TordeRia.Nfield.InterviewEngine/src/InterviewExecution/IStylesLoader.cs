using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// An internal interface for loading the current css.
    /// </summary>
    internal interface IStylesLoader
    {
        /// <summary>
        /// Reloads the styles.
        /// </summary>
        /// <param name="currentBlock">The currently executing block.</param>
        void ReloadStyles(IBlock currentBlock);
    }
}
