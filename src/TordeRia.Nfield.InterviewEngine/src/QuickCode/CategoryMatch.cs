/*
 * Matching by code (0) or by id (1).
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public enum CategoryMatch
    {
        Code = 0,
        Id = 1
    }
}
