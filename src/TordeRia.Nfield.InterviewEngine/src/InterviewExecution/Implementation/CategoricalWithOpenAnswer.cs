namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// A categorical value plus the open text typed for it.
    /// </summary>
    public class CategoricalWithOpenAnswer
    {
        /// <summary>
        /// Gets or sets the question id.
        /// </summary>
        public string QuestionId { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public string CategoricalValue { get; set; }

        /// <summary>
        /// Gets or sets the alpha value.
        /// </summary>
        public string AlphaValue { get; set; }
    }
}
