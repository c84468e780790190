/*
 * Keeps the interview's variables as a list in VariableTableState, one entry per variable
 * definition, plus a case-insensitive map from name to position. Attach fills both from the
 * definitions. Reads go by position or by name. Every write replaces the stored Variable object
 * instead of changing it, so IVariable objects captured earlier keep their old values and can
 * serve as undo values. Array elements are addressed from 1, and array index 0 means the whole
 * variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IVariableTable), Behavior = BindingBehavior.DoNotBind)]
    class VariableTable : ExecutionContextExtensionBase<IVariableTable, VariableTableState>, IVariableTable
    {
        readonly IEnumerable<IVariableDefinition> _variableDefinitions;
        readonly IDictionary<string, int> _nameToIndex = new Dictionary<string, int>();

        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            // Registers a factory that builds a table from a given set of variable definitions.
            dependencyResolver.AddInstanceBinding(new Func<IEnumerable<IVariableDefinition>, IVariableTable>
                (variableDefinitions => new VariableTable(variableDefinitions)));
        }

        public VariableTable(IEnumerable<IVariableDefinition> variableDefinitions)
        {
            _variableDefinitions = variableDefinitions;
        }

        public override void Attach(IExecutionContext owner)
        {
            base.Attach(owner);
            foreach (IVariableDefinition variableDefinition in _variableDefinitions)
            {
                // Positions follow the order in which the definitions are enumerated. Names are
                // upper-cased so that lookups ignore case. If two names differ only in case, both
                // get entries but the name maps to the later position.
                _nameToIndex[variableDefinition.Name.ToUpperInvariant()] = State.Values.Count;
                State.Values.Add(
                       new Variable(
                           variableDefinition.ArrayLength
                           , 0
                           , variableDefinition.DefaultValue()));
            }
        }

        public IVariable GetVariable(int variableIndex, int arrayIndex = 0)
        {
            // An arrayIndex of 0 or below returns the whole entry, which for an array is the
            // container. Above 0 it uses the one-based indexer, so arrayIndex 2 returns slot 1.
            return arrayIndex <= 0
                ? State.Values[variableIndex]
                : State.Values[variableIndex][arrayIndex];
        }

        public IVariable GetVariable(string variableName, int arrayIndex = 0)
        {
            int variableIndex;
            // Unknown names give null rather than an exception.
            return _nameToIndex.TryGetValue(variableName.ToUpperInvariant(), out variableIndex)
                ? GetVariable(variableIndex, arrayIndex)
                : null;
        }

        public IEnumerable<KeyValuePair<string, string>> SampleDataVariables
        {
            get
            {
                // Keys keep the definitions' original spelling. Dictionary.Add throws if two
                // sample-data definitions share an exact name.
                var simpleVars = new Dictionary<string, string>();
                var sampleDataVarNames = _variableDefinitions.Where(var => var.IsSampleData).Select(v => v.Name);
                foreach (var sampleDataVarName in sampleDataVarNames)
                {
                    simpleVars.Add(sampleDataVarName, GetVariable(sampleDataVarName).Value.ToString());
                }
                return simpleVars;
            }
        }

        public void SetValueByIndex(int index, int arrayIndex, object value)
        {
            var variable = State.Values[index];
            // Stores a fresh Variable for the element. For arrayIndex 3 the new object has Index 3
            // and goes into slot 2.
            if (arrayIndex > 0)
            {
                State.Values[index][arrayIndex] = new Variable(0, arrayIndex, value);
            }
            else if (variable.MaxIndex > 0)
            {
                if (ExecutionContext.EngineMode == EngineMode.DataMap)
                {
                    // We simply skip this element
                    return;
                }

                throw new ArgumentException("Index out of range");
            }
            else
            {
                State.Values[index] = new Variable(0, 0, value);
            }
        }

        public void InitializeSampleVariableArray(IVariableDefinition arrayVariable, int variableIndex, string value)
        {
            // Null input counts as empty. Values are separated by '|', and missing positions
            // become empty strings. For example, ArrayLength 3 and "4|x" on a numeric variable
            // give 4, 0 and 0, because "x" and the empty string fail to parse.
            string[] vectorValues = (value ?? string.Empty).Split('|');

            for (int i = 0; i < arrayVariable.ArrayLength; i++)
            {
                var singleValue = i < vectorValues.Length ? vectorValues[i] : string.Empty;

                if (arrayVariable.VariableType == VariableType.Numeric)
                {

                    double numericValue;

                    // double.TryParse without a culture argument uses the current culture's number
                    // format.
                    if (!double.TryParse(singleValue, out numericValue))
                    {
                        numericValue = 0;
                    }

                    // Elements are written one-based, hence i + 1.
                    SetValueByIndex(variableIndex, i + 1, numericValue);
                }
                else
                {
                    SetValueByIndex(variableIndex, i + 1, singleValue);
                }
            }
        }

        public void ResetVariables()
        {
            foreach (var variableDefinition in _variableDefinitions)
            {
                var index = _nameToIndex[variableDefinition.Name.ToUpperInvariant()];

                // Scalar sample-data variables get the shared InterviewDependentValue marker
                // instead of their default. Sample-data arrays and all other variables are rebuilt
                // from their definition.
                if (variableDefinition.IsSampleData && variableDefinition.ArrayLength == 0)
                {
                    State.Values[index] = new Variable(0, 0, Variable.InterviewDependentValue);
                    continue;
                }

                State.Values[index] = new Variable(variableDefinition.ArrayLength, 0, variableDefinition.DefaultValue());
            }
        }
    }
}
