/*
 * Pairs an integer error code with a string content payload.
 */
namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    public class ResponseData
    {
        public int ErrorCode { get; set; }
        public string Content { get; set; }
    }
}
