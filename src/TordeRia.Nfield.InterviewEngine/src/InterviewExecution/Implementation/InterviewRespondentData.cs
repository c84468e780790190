/*
 * Keeps an interview's respondent data in serializable state and turns it into questionnaire
 * variable values. FillData merges incoming name-to-values pairs into the state, and SaveData
 * passes the state to resume data. InitializeVariables first initializes the sample record with
 * the first value of each non-empty entry. It then walks the questionnaire's variable table and
 * writes matching values through the variable values helper or the variable table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using IVariableDefinition = TordeRia.Nfield.InterviewEngine.QuickCode.IVariableDefinition;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
	internal class InterviewRespondentData: 
		ExecutionContextExtensionBase<IInterviewRespondentData, InterviewRespondentDataState>,
		IInterviewRespondentData
	{
		#region Implementation of IInterviewRespondentData

		/// <summary>
		/// If the stored dictionary is null, a case-insensitive copy of data replaces it. Otherwise
		/// each incoming key overwrites an entry with the same name in any casing, and other
		/// entries stay.
		/// </summary>
		public void FillData(IDictionary<string, string[]> data)
		{
			var respondentData = State.RespondentData;
			if (respondentData == null)
				State.RespondentData = new Dictionary<string, string[]>(data, StringComparer.OrdinalIgnoreCase);
			else
			{
				foreach (var item in data)
				{
					respondentData[item.Key] = item.Value;
				}
			}
		}

		public void SaveData(IResumeData resumeData)
		{
			resumeData.SetRespondentData(State.RespondentData);					
		}

		public void InitializeVariables(bool updateHistory)
		{
			InitializeVariables(State.RespondentData ?? new Dictionary<string, string[]>(), updateHistory);
		}

		public void InitializeVariables(IDictionary<string, string[]> respondentData, bool updateHistory)
		{
			// The case-insensitive copy lets variable names match keys in any casing, whatever
			// comparer the caller used, and leaves the caller's dictionary untouched.
			respondentData = new Dictionary<string, string[]>(respondentData, StringComparer.OrdinalIgnoreCase);
			var variableValuesHelper = ExecutionContext.GetExtension<IVariableValuesHelper>();			
			var sampleRecord = ExecutionContext.GetExtension<IInterviewSampleRecord>();
			sampleRecord.Initialize(
				respondentData
					.Where(d => d.Value.Length != 0)
					.Select(d => new KeyValuePair<string, string>(d.Key, d.Value[0])));						
			var questionnaire = ExecutionContext.Survey.Questionnaire;
			for (var index = 0; index < questionnaire.VariableTable.Count; index++)
			{
				var variable = questionnaire.VariableTable[index];
				// Predefined variables are skipped unless they are sample data.
				if (variable.IsPredefined && !variable.IsSampleData) continue;
				if (!respondentData.TryGetValue(variable.Name, out string[] values)) continue;
				// A scalar takes the first value. For an array with several values, values[0] is
				// not used; values 1 up to the array length go to the matching elements. For
				// example, ArrayLength 3 with five values sets elements 1 to 3 from values[1] to
				// values[3].
				if (variable.ArrayLength == 0)
				{
					if (values.Length == 0) continue;					
					SetVariable(variableValuesHelper, variable, index, values[0], 0, updateHistory);
				}
				else if (values.Length > 1)
				{
					var limit = Math.Min(values.Length - 1, variable.ArrayLength);
					for (var j = 1; j <= limit; j++)
						SetVariable(variableValuesHelper, variable, index, values[j], j, updateHistory);
				}
				else
				{
					// With one value or none, the variable table initializes the whole sample
					// array; an empty array passes null.
					var variableTable = ExecutionContext.GetExtension<IVariableTable>();		
					variableTable.InitializeSampleVariableArray(variable, index, values.FirstOrDefault());
				}
			}
		}

		private static void SetVariable(IVariableValuesHelper variableValuesHelper, IVariableDefinition variable, int index, string value, int valuesIndex, bool updateHistory)
		{
			// Numeric text is parsed with invariant culture. Text that fails to parse is dropped,
			// so the variable is not set by this call.
			if (variable.VariableType == QuickCode.VariableType.Numeric)
			{
				if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var numericValue))
					variableValuesHelper.SetVariableValue(index, valuesIndex, numericValue, updateHistory);
			}
			else variableValuesHelper.SetVariableValue(index, valuesIndex, value, updateHistory);
		}

		#endregion
	}
}
