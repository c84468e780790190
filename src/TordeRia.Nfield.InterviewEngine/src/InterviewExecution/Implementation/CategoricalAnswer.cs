namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using Newtonsoft.Json;

    /// <summary>
    /// A categorical answer: the chosen value for a question id.
    /// </summary>
    public class CategoricalAnswer
    {
        /// <summary>
        /// Gets or sets the question id.
        /// </summary>
        public string QuestionId { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public string CategoricalValue { get; set; }
    }
}
