namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// A reference to this is shared to all questionnaire instances.
    /// </summary>
    public interface IEngine
    {
        /// <summary>
        /// Gets a factory for interviews.
        /// </summary>
        /// <value>
        /// The interview factory.
        /// </value>
        IInterviewFactory InterviewFactory { get; }

        /// <summary>
        /// Gets a factory for questionnaires.
        /// </summary>
        /// <value>
        /// The questionnaire factory.
        /// </value>
        IQuestionnaireFactory QuestionnaireFactory { get; }
    }
}
