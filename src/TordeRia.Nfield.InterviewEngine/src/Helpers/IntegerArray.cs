/*
 * Builds an array holding 0 to size-1 in order, so size 3 gives {0, 1, 2} and size 0 gives an
 * empty array.
 */
using System.Linq;

namespace TordeRia.Nfield.InterviewEngine.Helpers
{
    internal static class IntegerArray
    {
        public static int[] CreateIndexedArray(int size)
        {
            return Enumerable.Range(0, size).ToArray();
        }
    }
}
