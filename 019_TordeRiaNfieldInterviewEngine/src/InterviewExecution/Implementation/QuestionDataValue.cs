/*
 * Holds a numeric answer as a double plus a validity flag, so a cleared answer keeps its last
 * number but reads as empty and 0. Changes made with a non-null history log the previous number
 * and flag through a QuestionDataValueChange. A SetValue that repeats the held value logs nothing.
 * Codes are treated as numbers, and text is parsed with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class QuestionDataValue : IQuestionData
	{
		internal double _value;
		internal bool _valueValid;
		private string _id;
		internal string _openAnswer;

		private readonly IChangeFactory _changeFactory;

		public QuestionDataValue(string id, IField recordPosition, IChangeFactory changeFactory)
		{
			Ensure.ArgumentNotNull(id, "id");
			Ensure.ArgumentNotNull(recordPosition, "recordPosition");
			Ensure.ArgumentNotNull(changeFactory, "changeFactory");

			_id = id;
			_changeFactory = changeFactory;
			RecordPosition = recordPosition;
		}

		public string Id
		{
			get { return _id; }
		}

		public void AddCode(int code, IChangeHistory changeHistory)
		{
			SetValue(code, changeHistory);
		}

		public void RemoveCode(int code, IChangeHistory changeHistory)
		{
			// Clears only when the held value equals the code; removing any other code does
			// nothing.
			if (HasCode(code))
				Clear(changeHistory);
		}

		public bool HasCode(int code)
		{
			// The int is compared exactly with the double: 3 matches 3.0 but not 3.5.
			return _valueValid && code == _value;
		}

		public bool HasAnyCode(IEnumerable<int> codes)
		{
			if (_valueValid)
			{
				foreach (var code in codes)
				{
					if (HasCode(code))
						return true;
				}
			}
			return false;
		}

		public IEnumerable<int> Codes
		{
			get
			{
				var result = new List<int>();
				// The cast truncates, so a value of 3.7 is listed as code 3.
				if (_valueValid)
					result.Add((int)_value);
				return result;
			}
		}

		public double Value
		{
			get { return _valueValid ? _value : 0; }
		}

		public void SetValue(double value, IChangeHistory changeHistory)
		{
			if ( false == (_valueValid && _value == value) )
			{
				if (null != changeHistory)
				{
					// Logs the old number and flag, so undo can restore an earlier empty state as
					// well as an earlier value.
					changeHistory.Add(_changeFactory.CreateQuestionDataValueChange(this, _value, _valueValid));
				}
				_valueValid = true;
				_value = value;
			}
		}

		public string TextValue
		{
			get
			{
				return _valueValid
					? Value.ToString("F0", CultureInfo.InvariantCulture)
					: "";
			}
		}

		public void SetTextValue(string value, IChangeHistory changeHistory)
		{
			double val;
			// Null or unparsable text clears the answer instead of keeping the old one.
			if( Double.TryParse(value,
				                 NumberStyles.Number,
				                 CultureInfo.InvariantCulture,
				                 out val ) )
			{
				SetValue(val, changeHistory);
			}
			else
			{
				Clear(changeHistory);
			}
		}

		public bool Empty
		{
			get { return !_valueValid; }
		}

		public int Count
		{
			get { return _valueValid ? 1 : 0; }
		}

		public void Clear(IChangeHistory changeHistory)
		{
			if (_valueValid)
			{
				if (null != changeHistory)
				{
					// Logged as valid, so undo brings back the cleared number.
					changeHistory.Add(_changeFactory.CreateQuestionDataValueChange(this, _value, true));
				}
				_valueValid = false;
			}
		}

		public void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButton)
		{
			// The button flag makes no difference for numeric answers.
			SetTextValue(value, changeHistory);
		}

		public bool KeepData
		{
			get { return false; }
		}

		public void SetOpenAnswer(string id, string value, IChangeHistory changeHistory)
		{
			if (null != changeHistory)
			{
				changeHistory.Add(_changeFactory.CreateQuestionDataOpenAnswerChange(this, _id, _openAnswer));
			}
			_openAnswer = value;
		}

		public IEnumerable<KeyValuePair<string, string>> OpenAnswers
		{
			get
			{
				var result = new List<KeyValuePair<string, string>>();
				// An empty string still counts as an open answer; only null is left out.
				if (null != _openAnswer)
					result.Add(new KeyValuePair<string, string>(_id, _openAnswer));
				return result;
			}
		}

		public IField RecordPosition { get; private set; }

		public QuestionDataType DataType { get { return QuestionDataType.Numeric; } }
	}
}
