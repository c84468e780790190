namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// Interface that indicates if the system is in the init block
    /// </summary>
    internal interface IInterviewInitState
    {
        /// <summary>
        /// True while the interview runs inside its init block.
        /// </summary>
        bool IsInInitBlock { get; }
    }
}
