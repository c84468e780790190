/*
 * Writes variable values on top of IVariableTable, adding an undo entry to the current position's
 * change history before a write when history is on. Plain writes record history only in Screen
 * mode, while the language setters choose explicitly. It also spreads a list of answers over an
 * array variable, and reads and writes the interview language through the questionnaire's language
 * variables. The table and position are looked up on first use and cached until Detach.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof (IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class VariableValuesHelper : ExecutionContextExtensionBase<IVariableValuesHelper>, IVariableValuesHelper
    {
        IPosition _position;
        IVariableTable _variableTable;
        readonly IChangeFactory _changeFactory;
        readonly IExpressionEvaluator _expressionEvaluator;

        public VariableValuesHelper(IChangeFactory changeFactory, IExpressionEvaluator expressionEvaluator)
        {
            Ensure.ArgumentNotNull(changeFactory, nameof(changeFactory));
            _changeFactory = changeFactory;
            _expressionEvaluator = expressionEvaluator;
        }

        public override void Detach(IExecutionContext owner)
        {
            base.Detach(owner);
            _position = null;
            // Clearing the cached lookups makes them resolve again from whichever context the
            // helper is attached to next.
            _variableTable = null;
        }

        public void SetVariableValue(int index, int arrayIndex, object value)
        {
            SetVariableValue(index, arrayIndex, value, ExecutionContext.EngineMode == EngineMode.Screen);
        }

        public void SetVariableValue(int index, int arrayIndex, object value, bool setChangeHistory)
        {
            if (setChangeHistory)
            {
                // The previous value is fetched before the write. Because the table stores a new
                // Variable on each write, this object keeps the old value for undo.
                var previousValue = VariableTable.GetVariable(index, arrayIndex);
                Position.Current.ChangeHistory.Add(_changeFactory.CreateVariableChange(index, previousValue));
            }
            VariableTable.SetValueByIndex(index, arrayIndex, value);
        }

        public void SetVariableValues(IVariableReferenceArgument variableReference, IEnumerable<string> values, Func<string, bool, object> getAnswerValue)
        {
            var context = ExecutionContext.GetExtension<IEvaluatorContext>();

            var variable = context.GetVariableDefinition(variableReference.Index);

            // A null result means the reference has no array index, so elements from 1 to the
            // definition's ArrayLength are written.
            var arrayElement = _expressionEvaluator.EvaluateArrayIndex(variableReference.ArrayIndex, context);

            var currentIndex = 1;
            var maxIndex = variable.ArrayLength;
            var initializeRest = true;

            if (arrayElement != null)
            {
                // With an explicit index, only that one element is written, and getAnswerValue is
                // told not to initialize the rest. The double is truncated, so 2.7 selects element
                // 2.
                currentIndex = (int)arrayElement.ToDouble();
                maxIndex = currentIndex;
                initializeRest = false;
            }

            // Values beyond maxIndex are ignored. For example, ArrayLength 4 with values "a" and
            // "b" sets elements 1 and 2 from the answers, and then the loop below sets 3 and 4 to
            // the default.
            foreach (string value in values)
            {
                var answer = getAnswerValue(value, initializeRest);

                SetVariableValue(variableReference.Index, currentIndex, answer);

                if (++currentIndex > maxIndex)
                {
                    break;
                }
            }

            // With an explicit index and no values, that one element is set to the default.
            while (currentIndex <= maxIndex)
            {
                // Unattempted answer
                SetVariableValue(variableReference.Index, currentIndex, variable.DefaultValue());
                currentIndex++;
            }
        }

        public IEnumerable<KeyValuePair<string, string>> SampleDataVariables
        {
            get { return VariableTable.SampleDataVariables; }
        }

        public string CurrentLanguage
        {
            get
            {
                string currentLanguage = null;
                var languageIndex = ExecutionContext.Survey.Questionnaire.SystemLanguageVariableIndex;
                // -1 means the questionnaire has no such variable, and the result is then null.
                if (-1 != languageIndex)
                {
                    var evaluatorContext = ExecutionContext.GetExtension<IEvaluatorContext>();
                    currentLanguage = evaluatorContext.GetVariableValue(languageIndex, 0).ToString();
                }

                return currentLanguage;
            }
        }

        public void SetCurrentLanguage(string language)
        {
            SetLanguage(language);
        }

        public void ForceCurrentLanguage(string language)
        {
            SetLanguage(language, false);
        }

        /// <summary>
        /// The language variable and the system language variable each get the value when present.
        /// SetCurrentLanguage records history and ForceCurrentLanguage does not, whatever the
        /// engine mode.
        /// </summary>
        void SetLanguage(string language, bool setChangeHistory = true)
        {
            int languageIndex = ExecutionContext.Survey.Questionnaire.LanguageVariableIndex;
            if (-1 != languageIndex)
            {
                SetVariableValue(languageIndex, 0, language, setChangeHistory);
            }
            languageIndex = ExecutionContext.Survey.Questionnaire.SystemLanguageVariableIndex;
            if (-1 != languageIndex)
            {
                SetVariableValue(languageIndex, 0, language, setChangeHistory);
            }
        }

        /// <summary>
        /// Resolved from the execution context on first use, so the helper must be attached before
        /// these are read.
        /// </summary>
        IPosition Position => _position ?? (_position = ExecutionContext.GetExtension<IPosition>());

        IVariableTable VariableTable => _variableTable ?? (_variableTable = ExecutionContext.GetExtension<IVariableTable>());
    }
}
