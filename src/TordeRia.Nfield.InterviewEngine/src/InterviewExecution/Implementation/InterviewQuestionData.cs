using System;
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
	internal class InterviewQuestionData: 
		ExecutionContextExtensionBase<IInterviewQuestionData, InterviewQuestionDataState>,
		IInterviewQuestionData
	{
		private readonly IChangeFactory _changeFactory;
		private readonly IFieldFactory _fieldFactory;
		private readonly IQuestionDataFactory _questionDataFactory;

		public InterviewQuestionData(IChangeFactory changeFactory,IFieldFactory fieldFactory,IQuestionDataFactory questionDataFactory)
		{
			Ensure.ArgumentNotNull(changeFactory, nameof(changeFactory));
			Ensure.ArgumentNotNull(fieldFactory, nameof(fieldFactory));
			Ensure.ArgumentNotNull(questionDataFactory, nameof(questionDataFactory));

			_changeFactory = changeFactory;
			_fieldFactory = fieldFactory;
			_questionDataFactory = questionDataFactory;
		}

		/// <summary>
		/// Formats start time to InterviewStartTime question data format.
		/// </summary>
		/// <param name="time">DateTime to format.</param>
		/// <returns>Formatted DateTime.</returns>
		private static string FormatStartTime(DateTime time)
		{
			// Gives a 12 character yyyyMMddHHmm text, e.g. 2021-03-05 09:07 becomes
			// "202103050907", matching the 12 wide InterviewStartTime field.
			return string.Format(CultureInfo.InvariantCulture, "{0:0000}{1:00}{2:00}{3:00}{4:00}", time.Year, time.Month, time.Day, time.Hour, time.Minute);
		}

		/// <summary>
		/// Stores a answer in question datas.
		/// </summary>
		/// <param name="answer">
		/// Target answer
		/// </param>
		/// <param name="changeHistory">
		/// Target answer
		/// </param>
		private void StoreAnswer(Answer answer, IChangeHistory changeHistory)
		{
			var answerId = answer.AnswerId;
			var dataId = answerId;
			// An answer id counts as an open item only when "-button" appears after its first
			// character, so an id starting with it is not treated as one.
			var answerIdIsOpenItem = answerId.IndexOf("-button", StringComparison.OrdinalIgnoreCase) > 0;
			var buttonUsedHandling = answerIdIsOpenItem &&
									 this.ExecutionContext.CurrentBlock is QuestionBlock questionBlock &&
									 questionBlock.Options.HasFlag(QuestionnaireItemOptions.UseButtonsUsed);					
			var dataIdIndexOf = dataId.IndexOf('-'); // Is the index of prefix "-button" (for button data) and "-" for suffix e.g. "-m"
			// Everything from the first '-' is cut off unless the next character is 'm', so
			// "q1-open" becomes "q1" while "q1-m" stays whole; an id ending in '-' would index
			// past its end.
			if (dataIdIndexOf > 0 && dataId[dataIdIndexOf + 1] != 'm')    // skip the "-m" suffix
			{
				dataId = dataId.Substring(0, dataIdIndexOf);
			}

			var respondentAnswers = ExecutionContext.GetExtension<IRespondentAnswers>();

			if (!respondentAnswers.IsVisible(answer)) return;

			answer = respondentAnswers.TransformAnswer(answer);

			// The "-ub" suffix is added after trimming, so a button answer for "q1" is looked up
			// under "q1-ub".
			if (buttonUsedHandling)
			{
				dataId += "-ub";
			}

			// Answers with no matching data item are dropped without error; lookup ignores case.
			if (!State.DataItems.TryGetValue(dataId, out var dataItem)) return;

			// Ordered answers are stored here and then also passed through the open or plain value
			// branch below.
			if (answer.IsOrderAnswer())
			{
				dataItem.SetOrderedAnswers(answer.Value, changeHistory);                    
			}

			
			var dataIdIndexOfOpen = answerId.IndexOf("-open", StringComparison.OrdinalIgnoreCase); 
			if (dataIdIndexOfOpen > 0)
			{
				dataItem.SetOpenAnswer(answerId.Substring(0, dataIdIndexOfOpen), answer.Value, changeHistory);
			}
			else
			{
				// The flag is true for button items and for ids containing "-m" after the first
				// character.
				dataItem.SetAnswerValue(answer.Value, changeHistory, answerIdIsOpenItem || answerId.IndexOf("-m", StringComparison.OrdinalIgnoreCase) > 0);
			}
		}

		#region Implementation of IInterviewQuestionData

		/// <summary>
		/// Adds question data.
		/// </summary>
		/// <param name="dataItem">Dataset to add.</param>
		/// <param name="changeHistory">Change history.</param>
		public void Add(IQuestionData dataItem, IChangeHistory changeHistory)
		{
			if (dataItem == null) return;

			// A stored item marked KeepData is never replaced; otherwise the removal of the old
			// item is recorded before the addition of the new one.
			if (State.DataItems.TryGetValue(dataItem.Id, out var existingDataItem))
			{
				if (existingDataItem.KeepData) return;

				changeHistory?.Add(_changeFactory.CreateQuestionDataChange(existingDataItem, false));
			}
			State.DataItems[dataItem.Id] = dataItem;
			changeHistory?.Add(_changeFactory.CreateQuestionDataChange(dataItem, true));

			// The last occupied column, e.g. position 29 with length 12 gives 40. MaxPosition only
			// grows; Remove does not lower it.
			var maxPos = dataItem.RecordPosition.Position + dataItem.RecordPosition.Length - 1;
			if (maxPos > State.MaxPosition)
			{
				State.MaxPosition = maxPos;	
			}			
		}

		/// <summary>
		/// Removes dataset.
		/// </summary>
		/// <param name="dataItem">Dataset to remove.</param>
		public void Remove(IQuestionData dataItem)
		{
			State.DataItems.Remove(dataItem.Id);
		}

		/// <summary>
		/// Fins dataset by id in the dataset collection.
		/// </summary>
		/// <param name="id">Dataset id.</param>
		/// <returns>Found dataset.</returns>
		public IQuestionData Find(string id)
		{
			State.DataItems.TryGetValue(id, out var result);
			return result;
		}

		/// <summary>
		/// Iterates through resoondent answers and adds them to corresponding dataset.
		/// </summary>
		/// <param name="changeHistory">Change history.</param>
		public void StoreAnswers(IChangeHistory changeHistory)
		{
			var answers = ExecutionContext.GetExtension<IRespondentAnswers>();
			foreach (var answer in answers.Answers)
			{
				StoreAnswer(answer, changeHistory);
			}
		}

		/// <summary>
		/// Updates InterviewStartType dataset with current date.
		/// </summary>
		public void StoreInterviewStartTime()
		{
			// Update InterviewStartTime data item
			var interviewStartTimeData = Find("InterviewStartTime");
			interviewStartTimeData.SetTextValue(FormatStartTime(ExecutionContext.InterviewStartTime), null);
		}

		/// <summary>
		/// Updates InterviewDuration and InterviewScreenCount.
		/// </summary>
		public void StoreInterviewDurationAndScreenCount()
		{
			var position = ExecutionContext.GetExtension<IPosition>();
			// Update InterviewDuration data item
			var interviewDurationData = Find("InterviewDuration");
			interviewDurationData.SetValue(ExecutionContext.InterviewDuration, null);
			var interviewScreenCountData = Find("InterviewScreenCount");
			interviewScreenCountData.SetValue(position.CurrentScreenCount, null);
		}
		/// <summary>
		/// Gets maximum position of all datasets.
		/// </summary>
		public int MaxPosition => State.MaxPosition;

		/// <summary>
		/// Gets collection of all datasets.
		/// </summary>
		public IEnumerable<IQuestionData> Data => State.DataItems.Values;

		/// <summary>
		/// Initializes all header data items.
		/// </summary>
		public void InitializeHeader()
		{
			var sampleRecord = ExecutionContext.GetExtension<IInterviewSampleRecord>();

			// InterviewId
			var field = _fieldFactory.CreateField(1, 8, 0, FieldOptions.None); // PGR "A1"
			var dataItem = _questionDataFactory.CreateQuestionDataValue("InterviewId", field);
			dataItem.SetValue(sampleRecord.InterviewNumber, null);
			Add(dataItem, null);

			// InterviewSubSurvey
			field = _fieldFactory.CreateField(9, 2, 0, FieldOptions.None); // PGR "A9"
			dataItem = _questionDataFactory.CreateQuestionDataValue("InterviewSubSurvey", field);
			dataItem.SetValue(0, null);
			Add(dataItem, null);

			// InterviewDuration
			field = _fieldFactory.CreateField(11, 5, 0, FieldOptions.None); // PGR "A11"
			dataItem = _questionDataFactory.CreateQuestionDataValue("InterviewDuration", field);
			dataItem.SetValue(0, null);
			Add(dataItem, null);

			// InterviewScreenCount
			field = _fieldFactory.CreateField(16, 4, 0, FieldOptions.None); // PGR "A16"
			dataItem = _questionDataFactory.CreateQuestionDataValue("InterviewScreenCount", field);
			dataItem.SetValue(0, null);
			Add(dataItem, null);

			// InterviewerId
			field = _fieldFactory.CreateField(21, 8, 0, FieldOptions.None); // PGR "A21"
			dataItem = _questionDataFactory.CreateQuestionDataText("InterviewerId", field, false);
			dataItem.SetTextValue(ExecutionContext.InterviewerId, null);
			Add(dataItem, null);

			// InterviewStartTime
			field = _fieldFactory.CreateField(29, 12, 0, FieldOptions.None); // PGR "A29"
			dataItem = _questionDataFactory.CreateQuestionDataText("InterviewStartTime", field, false);
			dataItem.SetTextValue(FormatStartTime(ExecutionContext.InterviewStartTime), null);
			Add(dataItem, null);
		}

		#endregion
	}

}
