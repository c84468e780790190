/*
 * Writes variable values by variable index and array index, with an overload that says whether
 * change history is recorded; a multi-value setter takes a variable reference, string values and a
 * callback mapping a string and flag to an object; also exposes sample data pairs and
 * current-language access.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IVariableValuesHelper
    {
        void SetVariableValue(int index, int arrayIndex, object value);

        void SetVariableValue(int index, int arrayIndex, object value, bool setChangeHistory);

        void SetVariableValues(IVariableReferenceArgument variableReference, IEnumerable<string> values,
            Func<string, bool, object> getAnswerValue);

        IEnumerable<KeyValuePair<string, string>> SampleDataVariables { get; }

        string CurrentLanguage { get; }

        void SetCurrentLanguage(string language);

        void ForceCurrentLanguage(string language);
    }
}
