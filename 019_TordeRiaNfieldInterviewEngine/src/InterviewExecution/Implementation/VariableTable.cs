namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Collections.Generic;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine.Interfaces;
    using TordeRia.Nfield.InterviewEngine.QuickCode;

    [Binding(typeof(Interfaces.IVariableTable))]
    internal class VariableTable : Interfaces.IVariableTable, System.ServiceModel.IExtension<ExecutionContext>
    {
        private readonly System.Collections.Generic.IList<Interfaces.IVariable> _values = new System.Collections.Generic.List<Interfaces.IVariable>();

        private readonly System.Collections.Generic.IDictionary<string, int> _nameToIndex = new System.Collections.Generic.Dictionary<string, int>();

        public VariableTable(IEnumerable<IVariableDefinition> variableDefinitions)
        {
            foreach (var variableDefinition in variableDefinitions)
            {
                // Names are upper-cased with the invariant culture, so lookups ignore case. For a
                // duplicate name the later definition's slot wins in the map, but the earlier slot
                // stays in _values.
                _nameToIndex[variableDefinition.Name.ToUpperInvariant()] = _values.Count;
                // Number variables start at 0.0 and all other types at an empty string. Array
                // variables get that default in every element.
                _values.Add(new Variable(variableDefinition.ArrayLength, 0, DefaultValueForVariableType(variableDefinition.VariableType)));
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="variableIndex">Index of the variable.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        /// <returns>
        /// Variable value created from variable index and array index
        /// </returns>
        public IVariable GetVariable(int variableIndex, int arrayIndex = 0)
        {
            // arrayIndex 0 returns the whole variable; a positive value returns the 1-based
            // element.
            if (arrayIndex > 0)
            {
                return _values[variableIndex][arrayIndex];   
            }
            else
            {
                return _values[variableIndex];
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        /// <returns>
        /// Variable value created from variable name and array index
        /// </returns>
        public IVariable GetVariable(string variableName, int arrayIndex = 0)
        {
            var variableIndex = 0;
            // An unknown name returns null. A null name throws.
            if (!_nameToIndex.TryGetValue(variableName.ToUpperInvariant(), out variableIndex))
            {
                return null;
            }

            return GetVariable(variableIndex, arrayIndex);
        }

        /// <summary>
        /// Sets the value by index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="arrayIndex">The array value index.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// previous value
        /// </returns>
        public IVariable SetValueByIndex(int index, int arrayIndex, object value)
        {
            // Returns what was replaced: the whole variable, or only the element when arrayIndex
            // is positive, so VariableChange can undo either case.
            IVariable previousValue = _values[index];
            if (arrayIndex > 0)
            {
                IVariable regularValue = previousValue;
                previousValue = regularValue[arrayIndex];
                // The element is replaced inside the existing array object, which stays in
                // _values.
                regularValue[arrayIndex] = new Variable(0, arrayIndex, value);
            }
            else
            {
                // arrayIndex 0 replaces the whole entry with a scalar, even if it held an array.
                _values[index] = new Variable(0, 0, value);
            }
            
            return previousValue;
        }

        /// <summary>
        /// Default variable value based on variable type.
        /// </summary>
        /// <param name="variableType">Type of the variable.</param>
        /// <returns>
        /// Default value for the variable
        /// </returns>
        private static object DefaultValueForVariableType(VariableType variableType)
        {
            switch (variableType)
            {
                case VariableType.Number:
                    return 0.0d;
                default:
                   return string.Empty;
            }
        }

        /// <summary>
        /// Only validates the owner; the table keeps no reference to the context.
        /// </summary>
        public void Attach(ExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");
        }

        public void Detach(ExecutionContext owner)
        {
            Unused.Parameter(owner);
        }
    }
}
