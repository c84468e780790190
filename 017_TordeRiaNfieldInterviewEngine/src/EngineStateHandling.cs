namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// How engine handles the state.
    /// </summary>
    public enum EngineStateHandling 
    {
        /// <summary>
        /// Unknown, not supported.
        /// </summary>
        None = 0,

        /// <summary>
        /// Client perspective, the state is Nfield Web.
        /// </summary>
        Web = 1,

        /// <summary>
        /// Client perspective, the state is the task executor.
        /// </summary>
        TaskExecutor = 2,
        
        /// <summary>
        /// The engine performs also the state management.
        /// </summary>
        Capi = 3,
    }
}
