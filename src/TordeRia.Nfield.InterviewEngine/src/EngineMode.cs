namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Engine mode: Screen or DataMap. 
    /// With data map rendering, the engine will render the questionnaire in DataMap mode. 
    /// This will return the data map variables for each element in the questionnaire.
    /// </summary>
    public enum EngineMode
    {
        /// <summary>
        /// Screen is zero, so an unset mode defaults to screen rendering.
        /// </summary>
        Screen = 0,
        DataMap = 1,
    }
}
