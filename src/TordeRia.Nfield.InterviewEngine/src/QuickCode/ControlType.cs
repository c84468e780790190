/*
 * Explicitly numbered control actions, None being zero and Default five.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public enum ControlType
    {
        None = 0,
        Hide = 1,
        Show = 2,
        MarkMentioned = 3,
        MarkNotMentioned = 4,
        Default = 5
    }
}
