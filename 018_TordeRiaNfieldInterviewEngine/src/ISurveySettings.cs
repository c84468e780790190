namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Interface represents settings in survey that are relevant to interview, and that are shared with interview
    /// engine clients.
    /// </summary>
    public interface ISurveySettings
    {
        /// <summary>
        /// Survey name shared with interview engine clients.
        /// </summary>
        string Name { get; }
    }
}
