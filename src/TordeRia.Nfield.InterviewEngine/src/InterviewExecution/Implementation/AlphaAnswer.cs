namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using Newtonsoft.Json;

    /// <summary>
    /// An alpha answer: free text stored for a question id.
    /// </summary>
    public class AlphaAnswer
    {
        /// <summary>
        /// Gets or sets the question id.
        /// </summary>
        public string QuestionId { get; set; }

        /// <summary>
        /// Gets or sets the alpha value.
        /// </summary>
        public string AlphaValue { get; set; }
    }
}
