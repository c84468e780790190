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

        /// <summary>The offline app's name for Capi: the whole state goes to storage on each request.</summary>
        FullRoundtripOnly = Capi,
    }
}
