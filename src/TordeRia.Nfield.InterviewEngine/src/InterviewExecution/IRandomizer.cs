/*
 * Declares a randomizer: bounded integer draws, a settable record of every drawn number, order
 * arrays for a block's elements, and a matrix index.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IRandomizer
    {
        int Next(int max);
        IEnumerable<int> AllRandomNumbers { get; set; }
        int[] GenerateArray(IOrderedBlock blockToOrder, int totalCount, int totalNumberOfElementsToOrder, IEnumerable<int> originalValues = null);

        void SetCurrentMatrixIndex(int index);
    }
}
