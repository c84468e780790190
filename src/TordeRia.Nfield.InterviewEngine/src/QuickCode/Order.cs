/*
 * Category orderings, with None first, so None is the default value 0.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public enum Order
    {
        None,
        Randomized,
        Rotated,
        Sorted,
        Ordered
    }
}
