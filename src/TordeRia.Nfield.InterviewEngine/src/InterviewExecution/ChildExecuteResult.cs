namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// Tells the caller how to proceed after a child block has run.
    /// </summary>
    internal enum ChildExecuteResult
    {
        /// <summary>
        /// result to continue a "next" block
        /// </summary>
        Continue,
        /// <summary>
        /// result to skip a block
        /// </summary>
        ContinueOnSameLevel,
        /// <summary>
        /// Result to stop and wait for UI input - like an additional button or valid input
        /// </summary>
        Stop,
        /// <summary>
        /// Result to stop and to wait for UI input, when the containing block is evaluated in an expression context
        /// </summary>
        StopAndUnwind,
        /// <summary>
        /// Result to end the walk over the children, without waiting for input
        /// </summary>
        Break,
        /// <summary>
        /// Result to go into the child's own children
        /// </summary>
        Block
    }
}
