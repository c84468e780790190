/*
 * Keeps per-interview filter settings as a context extension: a filter dictionary parsed from a
 * property string, an argument-based filter, and a list of excluded response codes. HasFilters
 * reports whether either filter form is set, and Clear resets all three.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class FilterHelper : ExecutionContextExtensionBase<IFilterHelper>, IFilterHelper
    {
        private Dictionary<string, string> _listFilter = new Dictionary<string, string>();
        private List<int> _excludedCategories = new List<int>();
        private IEnumerable<IArgument> _listFilterArgument;

        public void Clear()
        {
            // Fresh instances rather than Clear calls, so a read-only view handed out earlier by
            // Filters keeps showing the old entries.
            _listFilter = new Dictionary<string, string>();
            _excludedCategories = new List<int>();
            _listFilterArgument = null;
        }

        public bool HasFilters
        {
            get { return _listFilter.Count > 0 || _listFilterArgument != null; }
        }

        public void SetFilters(string properties)
        {
            _listFilter = PropertiesHelper.SplitProperties(properties);
        }

        public void SetFilters(IEnumerable<IArgument> listFilterArgument)
        {
            _listFilterArgument = listFilterArgument;
        }

        public IEnumerable<IArgument> ListFilterArgument { get { return _listFilterArgument; } }

        public IDictionary<string, string> Filters
        {
            // Wraps the current dictionary without copying it, so the view follows later changes
            // to that instance but not its replacement by SetFilters or Clear.
            get { return new ReadOnlyDictionary<string, string>(_listFilter); }
        }

        public void AddExclusion(int responseCode)
        {
            // we do not want to add a same category code twice (if the list gets reset then we start over as well)
            if (_excludedCategories.Contains(responseCode))
                return;
            _excludedCategories.Add(responseCode);
        }

        public bool ShouldExclude(int responseCode)
        {
            // Linear search; thanks to the duplicate check in AddExclusion each code is stored at
            // most once.
            return _excludedCategories.Contains(responseCode);
        }
    }
}
