/*
 * Format of stored state, resume data or serialized, with explicit values.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public enum StateType
    {
        ResumeData = 0,
        Serialized = 1
    }
}
