/*
 * Declares generation of a display order as a sequence of integers, driven by a supplied
 * randomizer.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IDisplayOrderGenerator
    {
        IEnumerable<int> GenerateDisplayOrder(IRandomizer randomizer);
    }
}
