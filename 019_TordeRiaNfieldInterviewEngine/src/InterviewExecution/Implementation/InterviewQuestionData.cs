/*
 * Holds the interview's question data items keyed by id, writes submitted answers into them and
 * builds the fixed header items of the data record. InitializeHeader creates six header items
 * through the factories and adds them. StoreAnswers maps each answer id to its item and routes
 * open-text and button answers differently. Add records replacements and insertions in an optional
 * change history and tracks the highest record position in use. StoreInterviewStartTime and
 * StoreInterviewDurationAndScreenCount need InitializeHeader to have run and an attached execution
 * context.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.QuickCode;

#endregion

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal class InterviewQuestionData : IInterviewQuestionData
    {
        internal IExecutionContext ExecutionContext;
        private readonly IChangeFactory _changeFactory;
        private readonly IFieldFactory _fieldFactory;
        private readonly IQuestionDataFactory _questionDataFactory;

        /// <summary>
        /// OrdinalIgnoreCase makes "Q1" and "q1" the same item, both for answer lookup and for
        /// replacement in Add.
        /// </summary>
        internal readonly IDictionary<string, IQuestionData> DataItems = new Dictionary<string, IQuestionData>(StringComparer.OrdinalIgnoreCase);
        
        public InterviewQuestionData(IChangeFactory changeFactory, IFieldFactory fieldFactory, IQuestionDataFactory questionDataFactory)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            Ensure.ArgumentNotNull(fieldFactory, "fieldFactory");
            Ensure.ArgumentNotNull(questionDataFactory, "questionDataFactory");
            _changeFactory = changeFactory;
            _fieldFactory = fieldFactory;
            _questionDataFactory = questionDataFactory;
        }
 
        /// <summary>
        /// Year, month, day, hour and minute are zero-padded to 4+2+2+2+2 = 12 invariant digits,
        /// the same width given to the InterviewStartTime field in InitializeHeader.
        /// </summary>
        private static string FormatStartTime(DateTime time)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0:0000}{1:00}{2:00}{3:00}{4:00}", time.Year,
                time.Month, time.Day, time.Hour, time.Minute);
        }

        private void StoreAnswer(Answer answer, IChangeHistory changeHistory)
        {
            var answerId = answer.AnswerId;
            var id = answerId;
            // The item id is the text before the first hyphen, so "Q5-open" and "Q5-button" both
            // map to "Q5"; an id with no hyphen, or one that starts with a hyphen, is used whole.
            var i = answerId.IndexOf('-');
            if (i > 0)
                id = answerId.Substring(0, i);

            // The dictionary indexer throws KeyNotFoundException when no item with that id has
            // been added.
            var dataItem = DataItems[id];
            // Check if the answer includes an open text component.
            var p = answerId.IndexOf("-open", StringComparison.OrdinalIgnoreCase);
            // The open text is stored under the answer id cut before "-open", so "Q5-3-open"
            // passes "Q5-3" to the item.
            if (p > 0)
                dataItem.SetOpenAnswer(answerId.Substring(0, p), answer.Value, changeHistory);
            else
            {
                // If the answer is from a button then mark it to make it a member of the forward path.
                var isButton = answerId.IndexOf("-button", StringComparison.OrdinalIgnoreCase) > 0;
                dataItem.SetAnswerValue(answer.Value, changeHistory, isButton);
            }
        }

        public void Add(IQuestionData dataItem, IChangeHistory changeHistory)
        {
            if (dataItem == null) 
                return;
            IQuestionData existingDataItem;
            // When an item with that id exists and has KeepData set, the new item is dropped:
            // nothing is replaced, logged or counted toward MaxPosition. Otherwise the removal of
            // the old item is logged before the addition of the new one.
            if (DataItems.TryGetValue(dataItem.Id, out existingDataItem))
            {
                // retain data items for e.g. openRecordBlock portal active layout elements
                if (existingDataItem.KeepData) return;
                if (changeHistory != null)
                    changeHistory.Add(_changeFactory.CreateQuestionDataChange(existingDataItem, false));
            }
            DataItems[dataItem.Id] = dataItem;
            if (changeHistory != null)
                changeHistory.Add(_changeFactory.CreateQuestionDataChange(dataItem, true));

            // Last position the field covers; a field at position 29 with length 12 ends at 40.
            // MaxPosition only grows, and Remove does not lower it.
            var position = dataItem.RecordPosition.Position + dataItem.RecordPosition.Length - 1;
            if (position > MaxPosition)
                MaxPosition = position;
        }

        public void Remove(IQuestionData dataItem)
        {
            // Removes whatever item shares the id, without writing any change history.
            DataItems.Remove(dataItem.Id);
        }


        public IQuestionData Find(string id)
        {
            IQuestionData dataItem;
            // Leaves null for an unknown id. The header methods dereference the result directly,
            // so the header items must already exist.
            DataItems.TryGetValue(id, out dataItem);
            return dataItem;
        }  
          
        public void StoreAnswers(InterviewData interviewData, IChangeHistory changeHistory)
        {
            foreach (var answer in interviewData.Answers)
                StoreAnswer(answer, changeHistory);
        }

        public void StoreInterviewStartTime()
        {
            Find("InterviewStartTime").SetTextValue(FormatStartTime(ExecutionContext.InterviewStartTime), null);
        }

        public void StoreInterviewDurationAndScreenCount()
        {
            var position = ExecutionContext.GetExtension<IPosition>();
            Find("InterviewDuration").SetValue(ExecutionContext.InterviewDuration, null);
            Find("InterviewScreenCount").SetValue(position.CurrentScreenCount, null);
        }

        /// <summary>
        /// Highest end position among added items; it stays 0 until something is added.
        /// </summary>
        public int MaxPosition { get; private set; }

        public IEnumerable<IQuestionData> Data
        {
            get { return DataItems.Values; }
        }

        /// <summary>
        /// The first two CreateField arguments run 1,8 / 9,2 / 11,5 / 16,4 / 21,8 / 29,12. Each
        /// start equals the previous start plus its second argument, except that 20 is skipped
        /// before InterviewerId. All header items are added with no change history.
        /// </summary>
        public void InitializeHeader()
        {
            var sampleRecord = ExecutionContext.GetExtension<IInterviewSampleRecord>();
            
            IField field = _fieldFactory.CreateField(1, 8, 0, 0);
            var dataItem = _questionDataFactory.CreateQuestionDataValue("InterviewId", field);
            dataItem.SetValue(sampleRecord.InterviewNumber, null);
            Add(dataItem, null);

            field = _fieldFactory.CreateField(9, 2, 0, 0);
            dataItem = _questionDataFactory.CreateQuestionDataValue("InterviewSubSurvey", field);
            dataItem.SetValue(0, null);
            Add(dataItem, null);

            field = _fieldFactory.CreateField(11, 5, 0, 0);
            dataItem = _questionDataFactory.CreateQuestionDataValue("InterviewDuration", field);
            dataItem.SetValue(0, null); 
            Add(dataItem, null);

            field = _fieldFactory.CreateField(16, 4, 0, 0);
            dataItem = _questionDataFactory.CreateQuestionDataValue("InterviewScreenCount", field);
            dataItem.SetValue(0, null);
            Add(dataItem, null);

            field = _fieldFactory.CreateField(21, 8, 0, 0);
            dataItem = _questionDataFactory.CreateQuestionDataText("InterviewerId", field, false);
            dataItem.SetTextValue(ExecutionContext.InterviewerId, null);
            Add(dataItem, null);

            field = _fieldFactory.CreateField(29, 12, 0, 0);
            dataItem = _questionDataFactory.CreateQuestionDataText("InterviewStartTime", field, false);
            var interviewStartTime = FormatStartTime(ExecutionContext.InterviewStartTime);
            dataItem.SetTextValue(interviewStartTime, null);
            Add(dataItem, null);
        }

        public void Attach(ExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");
            ExecutionContext = owner;
        }

        public void Detach(ExecutionContext owner)
        {
            // DataItems and MaxPosition are kept; only the context link is dropped.
            ExecutionContext = null;
        }
    }
}
