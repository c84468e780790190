/*
 * Pairs a question identifier with the numeric value answered for it.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    public class NumericAnswer
    {
        public string QuestionId { get; set; }
        public double NumericValue { get; set; }
    }
}
