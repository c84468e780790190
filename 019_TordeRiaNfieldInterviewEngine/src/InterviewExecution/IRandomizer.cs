/*
 * Declares random number supply: a bounded next value, a settable sequence of future numbers, and
 * generation of an int array from an Order and a total count.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IRandomizer
    {
        int Next(int max);
        IEnumerable<int> FutureNumbers { get; set; }
        /// <summary>
        /// The number of elements to order is optional and defaults to null.
        /// </summary>
        int[] GenerateArray(Order order, int totalCount, int? totalNumberOfElementsToOrder = null);
    }
}
