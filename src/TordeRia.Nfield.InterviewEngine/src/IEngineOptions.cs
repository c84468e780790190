namespace TordeRia.Nfield.InterviewEngine
{
    using TordeRia.Nfield.InterviewEngine.QuickCode;

    /// <summary>
    /// User configurable options for the engine.
    /// </summary>
    public interface IEngineOptions
    {
        /// <summary>
        /// Restoring completed interviews should be prohibited, otherwise the existing data may be overwritten.
        /// </summary>
        bool RestoringCompletedInterviews { get; }

        /// <summary>
        /// Cdn url species address to static data.
        /// </summary>
        string AzureStorageCdnUrl { get; }

        /// <summary>
        /// Which QuickCode is being used. Here since we now support both AST and CodeDOM QuickCodes and we need to distinguish between them.
        /// </summary>
        QuestionnaireMode QuestionnaireMode { get; }
    }
}
