/*
 * Declares a single generic call that maps one sequence to another of the same element type.
 */
using System.Collections.Generic;

namespace TordeRia.Utilities
{
    public interface IRandomizer
    {
        IEnumerable<T> Randomize<T>(IEnumerable<T> source);
    }
}
