/*
 * Label placement choices; None is the first member and the zero default.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public enum LabelPosition
    {
        None,
        Before,
        After,
        Above,
        Below,
        Inside,
    }
}
