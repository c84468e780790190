/*
 * Holds a text answer as one string, where null means empty, and reads it as a number or code on
 * demand by parsing. Setters with a non-null history log the previous string through a
 * QuestionDataTextChange, and they skip both logging and assignment when nothing changes. A flag
 * records whether the last answer came from a button, and it switches the reported data type to
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class QuestionDataText : IQuestionData
	{
		internal string _value;
		private string _id;
		internal string _openAnswer;
		private bool _onlyOpenAnswers;
		private bool _holdsButton;

		private readonly IChangeFactory _changeFactory;

		public QuestionDataText(string id, IField recordPosition, IChangeFactory changeFactory, bool onlyOpenAnswers)
		{
			Ensure.ArgumentNotNull(id, "id");
			Ensure.ArgumentNotNull(recordPosition, "recordPosition");
			Ensure.ArgumentNotNull(changeFactory, "changeFactory");

			_id = id;
			_changeFactory = changeFactory;
			RecordPosition = recordPosition;
			_onlyOpenAnswers = onlyOpenAnswers;
		}

		public string Id
		{
			get { return _id; }
		}

		public void AddCode(int code, IChangeHistory changeHistory)
		{
			// A code becomes its text, so AddCode(3) stores "3" and replaces any earlier value.
			SetTextValue(code.ToString(CultureInfo.InvariantCulture), changeHistory);
		}

		public void RemoveCode(int code, IChangeHistory changeHistory)
		{
		}

		public bool HasCode(int code)
		{
			// Compares the parsed number, so "3.0" matches code 3 even though Codes yields nothing
			// for it.
			return _value != null && Value == code;
		}

		public bool HasAnyCode(IEnumerable<int> codes)
		{
			if (_value != null)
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
				int code;
				if (_value != null && Int32.TryParse(_value, out code))
					result.Add(code);
				return result;
			}
		}

		public double Value
		{
			get
			{
				double result;
				// Text that does not parse gives 0, the same as an empty answer; "1,234.5" reads
				// as 1234.5.
				return _value == null ||
				       !Double.TryParse(_value,
				                        NumberStyles.Number,
				                        CultureInfo.InvariantCulture,
				                        out result)
					       ? 0
					       : result;
			}
		}

		public void SetValue(double value, IChangeHistory changeHistory)
		{
			// F0 rounds to a whole number, so 2.6 is stored as "3".
			SetTextValue(value.ToString("F0", CultureInfo.InvariantCulture), changeHistory);
		}

		public string TextValue
		{
			get
			{
				return _value ?? "";
			}
		}

		public void SetTextValue(string value, IChangeHistory changeHistory)
		{
			// The flag is reset even when the value is unchanged and nothing is logged.
			_holdsButton = false;
			if (null != changeHistory)
			{
				if (null == value && null == _value)
					return;
				if (null != value && null != _value && value.Equals(_value, StringComparison.Ordinal))
					return;
				changeHistory.Add(_changeFactory.CreateQuestionDataTextChange(this, _value));
			}
			_value = value;
		}

		public bool Empty
		{
			get { return _value == null; }
		}

		public int Count
		{
			// An empty string is not Empty, but it counts as zero answers.
			get { return string.IsNullOrEmpty(_value) ? 0 : 1; }
		}

		public void Clear(IChangeHistory changeHistory)
		{
			_holdsButton = false;
			SetTextValue(null, changeHistory);
		}

		public void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButton)
		{
			// The button flag is set after SetTextValue because that call resets it.
			if (isButton || !_onlyOpenAnswers)
			{
				SetTextValue(value, changeHistory);
				_holdsButton = isButton;
			}
			else
				SetOpenAnswer(null, value, changeHistory);
		}

		public bool KeepData
		{
			get { return false; }
		}

		public void SetOpenAnswer(string id, string value, IChangeHistory changeHistory)
		{
			// Storing an open answer clears the text value first; the id argument is not used, and
			// the entry is keyed by the question id.
			SetTextValue(null, changeHistory);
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
				if (!string.IsNullOrEmpty(_openAnswer))
					result.Add(new KeyValuePair<string, string>(_id, _openAnswer));
				return result;
			}
		}

		public IField RecordPosition { get; private set; }

		public QuestionDataType DataType 
		{ 
			get
			{ 
				return _holdsButton ? QuestionDataType.Codes : QuestionDataType.Text; 
			}
		}
	}
}
