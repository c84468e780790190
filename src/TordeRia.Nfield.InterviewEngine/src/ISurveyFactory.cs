namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Factory interface that given a name and quick code instantiates a survey
    /// </summary>
    public interface ISurveyFactory
    {
        /// <summary>
        /// Builds a survey from its name and the raw quick-code bytes.
        /// </summary>
        ISurvey CreateSurvey(string name, byte[] quickCode);
    }
}
