/*
 * Holds filters for an answer list, either as string key/value pairs or as parsed filter
 * arguments, together with a set of response codes to exclude.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IFilterHelper
    {
        IDictionary<string, string> Filters { get; }
        IEnumerable<IArgument> ListFilterArgument { get; }
        void Clear();
        bool HasFilters { get; }
        /// <summary>
        /// Filters can be set from a property string or from parsed arguments.
        /// </summary>
        void SetFilters(string properties);
        void SetFilters(IEnumerable<IArgument> listFilterArgument);
        /// <summary>
        /// AddExclusion and ShouldExclude work on the same response codes, so a code that has been
        /// added reports true.
        /// </summary>
        void AddExclusion(int responseCode);
        bool ShouldExclude(int responseCode);
    }
}
