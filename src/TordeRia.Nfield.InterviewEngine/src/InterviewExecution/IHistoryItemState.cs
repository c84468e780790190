using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// The interface of the history states
    /// </summary>
    internal interface IHistoryItemState<T> where T:struct
    {
        /// <summary>
        /// The current index
        /// </summary>
        /// <remarks>
        /// This property contains the index of the history list.
        /// </remarks>
        int CurrentIndex { get; set; }

        /// <summary>
        /// The history list
        /// </summary>
        /// <remarks>
        /// This property contains the history list
        /// </remarks>
        IList<T> History { get; set; }
    }
}
