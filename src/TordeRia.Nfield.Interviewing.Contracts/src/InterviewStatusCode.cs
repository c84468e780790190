/*
 * Interview status codes whose values equal HTTP status numbers, such as 301.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public enum InterviewStatusCode
    {
        None = 0,
        Continue = 100,
        Completed = 200,
        Error = 500,
        Redirect = 301
    }
}
