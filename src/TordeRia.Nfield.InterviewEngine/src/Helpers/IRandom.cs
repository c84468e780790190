/*
 * Declares a source of random integers, with and without an upper bound.
 */
namespace TordeRia.Nfield.InterviewEngine.Helpers
{
    internal interface IRandom
    {
        int Next();

        int Next(int maxValue);
    }
}
