/*
 * Where a label sits relative to its item; None is 0, the default.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public enum LabelPosition
    {
        None = 0,
        Before = 1,
        After = 2,
        Above = 3,
        Below = 4,
        Inside = 5
    }
}
