/*
 * Keeps the respondent's sample record as a case-insensitive string dictionary and moves values
 * between it and the questionnaire variables. Initialize loads the record from the survey by
 * respondent key. InitializeVariables copies sample-data fields into variables and sets the
 * current language. Update writes the end reason, the sample-data variables and, when needed, the
 * system language back into the record. The evaluator and variable helpers are fetched lazily from
 * the attached context.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using TordeRia.DependencyInjection;
using TordeRia.Logging;

#endregion

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal class InterviewSampleRecord : IInterviewSampleRecord
    {
        internal IExecutionContext ExecutionContext;
        private readonly IActionsLog _log;
        /// <summary>
        /// Null until Initialize runs; InterviewNumber and InterviewerId handle that, but
        /// IsTestRecord, Language, Update and InitializeVariables assume it is set.
        /// </summary>
        private IDictionary<string, string> _record;

        private IEvaluatorContext _evaluatorContext;
        private IVariableValuesHelper _variableValuesHelper;

        public InterviewSampleRecord(IActionsLog log)
        {
            Ensure.ArgumentNotNull(log, "log");
            // The logger is named after the runtime type.
            _log = log.GetLogger(GetType().Name);
        }

        private IEvaluatorContext EvaluatorContext
        {
            get { return _evaluatorContext ?? (_evaluatorContext = ExecutionContext.GetExtension<IEvaluatorContext>()); }
        }

        private IVariableValuesHelper VariableValuesHelper
        {
            get
            {
                return _variableValuesHelper ??
                       (_variableValuesHelper = ExecutionContext.GetExtension<IVariableValuesHelper>());
            }
        }

        #region IInterviewSampleRecord Members

        /// <summary>
        /// Falls back to 0 when there is no record, the key is missing or the text does not parse:
        /// "42" gives 42, "abc" gives 0.
        /// </summary>
        public int InterviewNumber
        {
            get
            {
                int n;
                if (null != _record && _record.ContainsKey("TTInterviewNumber") &&
                    int.TryParse(_record["TTInterviewNumber"], out n))
                    return n;
                return 0;
            }
        }

        public bool IsTestRecord
        {
            // Compares the stored text with the integer value of AvailabilityCode.Private written
            // in "d" format; the indexer throws if the key is missing.
            get { return _record["TTAvailabilityCode"] == ((int)AvailabilityCode.Private).ToString("d"); }
        }

        public IEnumerable<KeyValuePair<string, string>> Record
        {
            get { return _record; }
        }

        public string Language
        {
            get
            {
                string s;
                // An empty string when TTLanguage is absent.
                return _record.TryGetValue("TTLanguage", out s) ? s : String.Empty;
            }
        }

        public string InterviewerId
        {
            get
            {
                // Falls back to eight zeros when there is no record or no TTInterviewerId entry.
                return null != _record && _record.ContainsKey("TTInterviewerId")
                    ? _record["TTInterviewerId"]
                    : "00000000";
            }
        }

        public void Initialize()
        {
            _log.Verbose("in Initialize");
            var sampleData = ExecutionContext.Survey.GetSampleRecord(ExecutionContext.RespondentKey);
            // Copies into a new dictionary with OrdinalIgnoreCase; ToDictionary throws if two
            // source keys differ only by case.
            _record = sampleData.ToDictionary(
                pair => pair.Key,
                pair => pair.Value,
                StringComparer.OrdinalIgnoreCase);
        }

        public void Update()
        {
            // The end reason is stored as its integer value in invariant culture.
            _record["TTStatusCode"] = ((int)ExecutionContext.InterviewEndReason).ToString(CultureInfo.InvariantCulture);

            foreach (
                var definition in
                    ExecutionContext.Survey.Questionnaire.VariableTable.Where(
                        definition => definition.IsSampleData))
            {
                // Reads index 0 of each sample-data variable and writes its text form under the
                // variable's name.
                var value = EvaluatorContext.GetVariableValue(definition.Name, 0);
                _record[definition.Name] = value.ToString();
                _log.Verbose("Update: {0}={1}", definition.Name, value.ToString());
            }

            //If a language question is present the appropriate variable will be calculated in CalculateVariables.
            //Otherwise we make sure the current system language is stored.
            if (ExecutionContext.Survey.Questionnaire.LanguageVariableIndex == -1 &&
                ExecutionContext.Survey.Questionnaire.SystemLanguageVariableIndex != -1)
                _record["TTLanguage"] = EvaluatorContext.GetVariableValue(
                    ExecutionContext.Survey.Questionnaire.SystemLanguageVariableIndex, 0).ToString();
        }

        public void InitializeVariables(string language)
        {
            var questionnaire = ExecutionContext.Survey.Questionnaire;
            // Loops by index because SetVariableValue addresses variables by their position in the
            // variable table.
            for (var index = 0; index < questionnaire.VariableTable.Count; index++)
            {
                var variableDefinition = questionnaire.VariableTable[index];
                string value;
                // Sample-data variables without a record entry are left untouched, and a null
                // entry is stored as an empty string.
                if (variableDefinition.IsSampleData && _record.TryGetValue(variableDefinition.Name, out value))
                    VariableValuesHelper.SetVariableValue(index, 0, value ?? String.Empty);
            }

            // An explicit language argument wins, then TTLanguage from the record; otherwise an
            // empty string is passed.
            VariableValuesHelper.SetCurrentLanguage(!string.IsNullOrEmpty(language) ? language : Language);
        }

        #endregion

        public void Attach(ExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");
            ExecutionContext = owner;
        }

        public void Detach(ExecutionContext owner)
        {
            ExecutionContext = null;
        }
    }
}
