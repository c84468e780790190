using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// The respondent's sample record: read from the survey when the interview starts, its
    /// sample-data variables put into the questionnaire's variables, and the variables and end
    /// reason written back into it when the interview is saved.
    /// </summary>
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class InterviewSampleRecord : ExecutionContextExtensionBase<IInterviewSampleRecord>, IInterviewSampleRecord
    {
        /// <summary>
        /// Keys ignore case so column names match variable names. Initialize replaces the
        /// dictionary with another case-insensitive one.
        /// </summary>
        private IDictionary<string, string> _record = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private IEvaluatorContext EvaluatorContext => ExecutionContext.GetExtension<IEvaluatorContext>();

        private IVariableValuesHelper VariableValuesHelper => ExecutionContext.GetExtension<IVariableValuesHelper>();

        /// <summary>
        /// A missing or non-integer value gives 0.
        /// </summary>
        public int InterviewNumber =>
            _record.TryGetValue(SampleRecordColumns.InterviewNumber, out var value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : 0;

        public IEnumerable<KeyValuePair<string, string>> Record => _record;

        /// <summary>The record with each multi-valued sample variable (values separated by ';') as one entry a value.</summary>
        public IEnumerable<KeyValuePair<string, string>> RecordWithExpandedMultiVariables =>
            _record.SelectMany(pair => (pair.Value ?? string.Empty).Contains(';')
                ? pair.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(value => new KeyValuePair<string, string>(pair.Key, value))
                : new[] { pair });

        /// <summary>
        /// A missing column gives the empty string, which InitializeVariables treats as no
        /// language.
        /// </summary>
        public string Language => _record.TryGetValue(SampleRecordColumns.Language, out var language) ? language : string.Empty;

        public async Task InitializeAsync(CancellationToken cancellationToken)
        {
            var sampleRecord = await ExecutionContext.Survey.GetSampleRecordAsync(ExecutionContext.InterviewId, ExecutionContext.RespondentKey, ExecutionContext.InterviewType, cancellationToken);
            Initialize(sampleRecord);
        }

        public void Initialize(IEnumerable<KeyValuePair<string, string>> sampleRecordValues)
        {
            // Starts from an empty record, so earlier columns are dropped. Null input gives an
            // empty record, and for keys equal but for case the last wins.
            _record = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in sampleRecordValues ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                _record[pair.Key] = pair.Value;
            }
        }

        public Task UpdateAsync(CancellationToken cancellationToken)
        {
            // Cancellation is checked once, before any column is written.
            cancellationToken.ThrowIfCancellationRequested();
            // The status code is the end reason's numeric value in invariant culture.
            _record[SampleRecordColumns.StatusCode] = ((int)ExecutionContext.InterviewEndReason).ToString(CultureInfo.InvariantCulture);
            UpdateSampleVariables();
            return Task.CompletedTask;
        }

        public void UpdateSampleVariables()
        {
            var questionnaire = ExecutionContext.Survey.Questionnaire;
            for (var index = 0; index < questionnaire.VariableTable.Count; index++)
            {
                var definition = questionnaire.VariableTable[index];
                if (definition.IsSampleData)
                {
                    // Only element 0 of each sample variable is written back. Null becomes the
                    // empty string.
                    _record[definition.Name] = EvaluatorContext.GetVariableValue(index, 0)?.ToString() ?? string.Empty;
                }
            }

            // Without a language variable in the sample, the current system language is kept.
            if (questionnaire.LanguageVariableIndex == -1 && questionnaire.SystemLanguageVariableIndex != -1)
            {
                _record[SampleRecordColumns.Language] = EvaluatorContext.GetVariableValue(questionnaire.SystemLanguageVariableIndex, 0)?.ToString() ?? string.Empty;
            }
        }

        public void InitializeVariables(string language)
        {
            var questionnaire = ExecutionContext.Survey.Questionnaire;
            for (var index = 0; index < questionnaire.VariableTable.Count; index++)
            {
                var definition = questionnaire.VariableTable[index];
                if (definition.IsSampleData && _record.TryGetValue(definition.Name, out var value))
                {
                    // A null column value sets the variable to the empty string.
                    VariableValuesHelper.SetVariableValue(index, 0, value ?? string.Empty);
                }
            }

            // A language passed in wins over the record's Language column.
            VariableValuesHelper.SetCurrentLanguage(!string.IsNullOrEmpty(language) ? language : Language);
        }
    }
}
