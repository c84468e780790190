/*
 * Holds a coded answer as a set of integer codes plus open answers keyed by text ids, and lets a
 * question allow either one code or several. Every change made with a non-null history also logs a
 * change that reverts it. Calls with a null history, as undo itself makes, change the data without
 * logging. Numeric and text views of the answer come from the largest selected code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Linq;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class QuestionDataCodes : IQuestionData
	{
		private readonly bool _multiple;
		private readonly string _id;
		internal readonly Dictionary<int, object> _codes;
		internal readonly Dictionary<string, string> _openAnswers;
		private readonly IChangeFactory _changeFactory;

		public QuestionDataCodes(string id, bool multiple, IField recordPosition, IChangeFactory changeFactory)
		{
			Ensure.ArgumentNotNull(id, "id");
			Ensure.ArgumentNotNull(recordPosition, "recordPosition");
			Ensure.ArgumentNotNull(changeFactory, "changeFactory");

			_id = id;
			_multiple = multiple;
			_changeFactory = changeFactory;
			RecordPosition = recordPosition;
			_codes = new Dictionary<int, object>();
			_openAnswers = new Dictionary<string, string>();
		}

		public string Id
		{
			get { return _id; }
		}

		public void AddCode(int code, IChangeHistory changeHistory)
		{
			// Negative codes are dropped, so every code added here is zero or more.
			if (code < 0)
				return;

			// A single code question may not have multiple codes
			if (!_multiple)
				Clear(changeHistory);

			// Clearing happens before this check, so re-adding the held code on a single-code
			// question logs a removal and then an add.
			if (_codes.ContainsKey(code))
				return;

			_codes[code] = null;
			if (changeHistory != null)
			{
				changeHistory.Add(_changeFactory.CreateQuestionDataCodeChange(this, code, true));
			}
		}

		public void RemoveCode(int code, IChangeHistory changeHistory)
		{
			if (!_codes.ContainsKey(code))
				return;
			_codes.Remove(code);
			if (null != changeHistory)
			{
				changeHistory.Add(_changeFactory.CreateQuestionDataCodeChange(this, code, false));
			}
		}

		public bool HasCode(int code)
		{
			return _codes.ContainsKey(code);
		}

		public bool HasAnyCode(IEnumerable<int> codes)
		{
			foreach (var code in codes)
			{
				if (HasCode(code))
					return true;
			}
			return false;
		}

		public IEnumerable<int> Codes
		{
			get { return _codes.Keys; }
		}

		public double Value
		{
			get
			{
				if (_codes.Count == 0)
					return 0;

				// Example: codes 2 and 5 give 5; any code AddCode allows is above the -1 start.
				var v = -1;
				foreach (var code in _codes.Keys)
				{
					if (code > v)
						v = code;
				}
				return v;
			}
		}

		public void SetValue(double value, IChangeHistory changeHistory)
		{
			// Clearing first makes this a replacement even on a multiple-code question; the cast
			// truncates, so 4.9 stores code 4.
			Clear(changeHistory);
			AddCode((int)value, changeHistory);
		}

		public string TextValue
		{
			get
			{
				return _codes.Count == 0
					       ? ""
					       : Value.ToString("F0", CultureInfo.InvariantCulture);
			}
		}

		public void SetTextValue(string value, IChangeHistory changeHistory)
		{
			Clear(changeHistory);
			int code;
			// Unparsable text such as "abc" leaves the question empty, because the codes were
			// already cleared.
			if (!Int32.TryParse(value, out code))
				return;
			AddCode(code, changeHistory);
		}

		public bool Empty
		{
			get { return _codes.Count == 0; }
		}

		public int Count
		{
			get { return _codes.Count; }
		}

		public void Clear(IChangeHistory changeHistory)
		{
			if (null != changeHistory)
			{
				// Each held code is logged as a removal whose undo adds it back.
				foreach (var code in _codes.Keys)
				{
					changeHistory.Add(_changeFactory.CreateQuestionDataCodeChange(this, code, false));
				}
			}

			_codes.Clear();
		}

		public void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButton)
		{
			// Non-button values need text before a '-' and a number after it: "Q1-3" adds 3, while
			// "-3" or "3" is ignored. Codes are added, not replaced.
			if (!isButton)
			{
				var pos = value.IndexOf('-');
				if (pos <= 0)
					return;
				value = value.Substring(pos + 1);
			}
			int code;
			if (!Int32.TryParse(value, out code))
				return;
			AddCode(code, changeHistory);
		}

		public bool KeepData
		{
			get { return _multiple; }
		}

		public void SetOpenAnswer(string id, string value, IChangeHistory changeHistory)
		{
			if (null != changeHistory)
			{
				string prevOAValue;
				// The earlier value, or null when there was none, is logged, so undo restores the
				// value or removes the entry.
				if (_openAnswers.TryGetValue(id, out prevOAValue))
					changeHistory.Add(_changeFactory.CreateQuestionDataOpenAnswerChange(this, id, prevOAValue));
				else
					changeHistory.Add(_changeFactory.CreateQuestionDataOpenAnswerChange(this, id, null));
			}

			if (null == value)
				_openAnswers.Remove(id);
			else
				_openAnswers[id] = value;
		}

		public IEnumerable<KeyValuePair<string,string>> OpenAnswers
		{
			get
			{
				// Only open answers whose key ends, after its first '-', in a selected code are
				// returned: key "x-4" appears only while code 4 is held, and a key with no '-' is
				// parsed whole.
				return _openAnswers.Where(answer => _codes.ContainsKey(int.Parse(answer.Key.Substring(answer.Key.IndexOf('-') + 1), CultureInfo.InvariantCulture)));
			}
		}

		public IField RecordPosition { get; private set; }

		public QuestionDataType DataType { get { return QuestionDataType.Codes; } }
	}
}
