namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Represents the state that the <see cref="ICatiInterviewService"/> service is in
    /// </summary>
    public enum InterviewStatusCode
    {
        /// <summary>
        /// The values follow HTTP-style classes: 100 means carry on, 200 means done, and 500 means
        /// error. None (0) means no status has been set.
        /// </summary>
        None = 0,
        /// <summary>
        /// Normal operation mode when no exceptional situations occur
        /// </summary>
        Continue = 100,
        /// <summary>
        /// The <see cref="ICatiInterviewService"/> service is no longer operational.
        /// Either because a new start id was provided, or because the interview ended.
        /// When interview ends, the reason is provided in <see cref="InterviewStatus.StatusReason">StatusReason</see>
        /// </summary>
        Completed = 200,

        /// <summary>
        /// The <see cref="ICatiInterviewService"/> service has entered an unrecoverable error state. 
        /// Some properties of the service may not be in sync.  The state is explained in Properties.EngineErrorText
        /// </summary>
        Error = 500,
    }
}
