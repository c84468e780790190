/*
 * Holds a question's selected answer codes, open-answer texts keyed by id, an answer order and a
 * display order. Each edit records its inverse in the given change history so it can be undone.
 * Single-choice data clears existing codes before every add, so at most one code remains, while
 * multiple-choice data accumulates codes. Passing a null history changes the data without
 * recording anything, which the undo records rely on. Objects are persisted with protobuf-net, and
 * the parameterless constructor rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault=true)]
    internal class QuestionDataCodes : IQuestionData
    {
        [ProtoMember(1)]
        private readonly bool _multiple;
        [ProtoMember(2)]
        private readonly String _id;
        /// <summary>
        /// Keys are the selected codes. AddCode stores null as the value, so the dictionary serves
        /// as a set.
        /// </summary>
        [ProtoMember(3)]
        internal readonly Dictionary<int, int?> _codes;
        [ProtoMember(4)]
        internal readonly Dictionary<string, string> _openAnswers;
        [ProtoMember(5)]
        public IField RecordPosition { get; private set; }
        [ProtoMember(6)]
        private string _orderedAnswers;
        [ProtoMember(7)]
        public string DisplayOrder { get; private set; }
        /// <summary>
        /// Not serialized; the parameterless constructor resolves it again.
        /// </summary>
        private readonly IChangeFactory _changeFactory;

        public QuestionDataCodes()
        {
            // Valid only inside a ProtobufDeserializationStatic.MakeAvailable scope on this
            // thread; otherwise the Resolver getter throws.
            _changeFactory =
                ProtobufDeserializationStatic
                    .Resolver
                    .Resolve<IChangeFactory>();
            _codes = new Dictionary<int, int?>();
            _openAnswers = new Dictionary<string, string>();
        }

        public QuestionDataCodes(String id, bool multiple, IField recordPosition, IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(id, "id");
            Ensure.ArgumentNotNull(recordPosition, "recordPosition");
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");

            _id = id;
            _multiple = multiple;
            _changeFactory = changeFactory;
            RecordPosition = recordPosition;
            _codes = new Dictionary<int, int?>();
            _openAnswers = new Dictionary<string, string>();
        }

        public string Id
        {
            get
            {
                return _id;
            }
        }

        public void AddCode(int code, IChangeHistory changeHistory)
        {
            // Example: single choice holding {3} and AddCode(5) records the removal of 3, clears,
            // adds 5 and records a change that removes 5 on undo. AddCode(3) in the same state
            // still clears first.
            if (!_multiple)
            {
                Clear(changeHistory);
            }

            // A code already present is ignored and records nothing beyond the clear above.
            if (_codes.ContainsKey(code))
            {
                return;
            }
            _codes[code] = default(int?);
            if (changeHistory != null)
            {
                // Recorded with removeCode true, so undoing this add removes the code again.
                changeHistory.Add(_changeFactory.CreateQuestionDataCodeChange(this, code, true));
            }
        }

        public void RemoveCode(int code, IChangeHistory changeHistory)
        {
            // Removing a code that is not present does nothing. A removal is recorded with
            // removeCode false, so undo puts the code back.
            if (_codes.ContainsKey(code))
            {
                _codes.Remove(code);
                if (changeHistory != null)
                {
                    changeHistory.Add(_changeFactory.CreateQuestionDataCodeChange(this, code, false));
                }
            }
        }

        public bool HasCode(int code)
        {
            return _codes.ContainsKey(code);
        }

        public IEnumerable<int> Codes
        {
            get
            {
                return _codes.Keys;
            }
        }

        public double Value
        {
            get
            {
                if (_codes.Count == 0)
                {
                    return 0;
                }
                // Returns the largest selected code. For example, codes {2, 5} give 5, and no
                // codes give 0.
                var maxKey = -1;
                foreach (var key in _codes.Keys)
                {
                    if (key > maxKey)
                    {
                        maxKey = key;
                    }
                }
                return maxKey;
            }
        }

        public void SetValue(double value, IChangeHistory changeHistory)
        {
            Clear(changeHistory);
            // The cast truncates the double, so 3.9 becomes code 3.
            AddCode((int)value, changeHistory);
        }

        public string TextValue
        {
            get
            {
                if (_codes.Count == 0)
                {
                    return ("");
                }
                else
                {
                    // F0 with the invariant culture prints the largest code without decimals, so
                    // code 7 gives "7".
                    return (Value.ToString("F0", CultureInfo.InvariantCulture));
                }
            }
        }

        public void SetTextValue(string value, IChangeHistory changeHistory)
        {
            Clear(changeHistory);
            // An unparseable string such as "abc" leaves the data cleared with no code added.
            var intValue = Int32.MinValue;
            if (Int32.TryParse(value, out intValue))
                AddCode(intValue, changeHistory);
        }

        public bool Empty
        {
            get
            {
                return (_codes.Count == 0);
            }
        }

        public int Count
        {
            get
            {
                return _codes.Count;
            }
        }

        public void Clear(IChangeHistory changeHistory)
        {
            if (changeHistory != null)
            {
                // Each removed code is recorded with removeCode false, so undo adds the codes back
                // one by one.
                foreach (var code in _codes.Keys)
                {
                    changeHistory.Add(_changeFactory.CreateQuestionDataCodeChange(this, code, false));
                }
            }
            _codes.Clear();
        }

        public void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButtonOrMulti)
        {
            string[] codesAsStrings;
            // Input that is not a button or multi answer must have a prefix before a dash, so
            // "Q1-4" becomes "4". A dash at index 0, or no dash at all, sets nothing. The
            // remainder is still split on commas.
            if (!isButtonOrMulti)
            {
                var questionIndex = value.IndexOf('-');
                if (questionIndex <= 0)
                {
                    return;
                }
                value = value.Substring(questionIndex + 1);
            }

            codesAsStrings = value.Split(',');

            // Existing codes are not cleared first. For single choice each AddCode clears, so
            // "2,5" ends with only code 5. Pieces that do not parse are skipped.
            foreach (var codeStr in codesAsStrings)
            {
                int code;
                if (int.TryParse(codeStr, out code))
                    AddCode(code, changeHistory);
            }
        }

        public bool KeepData
        {
            get
            {
                return _multiple;
            }
        }

        public void SetOpenAnswer(String id, String value, IChangeHistory changeHistory)
        {
            // The previous text, or null when there was none, is recorded so that undo can restore
            // it.
            if (changeHistory != null)
            {
                String previousValue;
                if (_openAnswers.TryGetValue(id, out previousValue))
                {
                    changeHistory.Add(_changeFactory.CreateQuestionDataOpenAnswerChange(this, id, previousValue));
                }
                else
                {
                    changeHistory.Add(_changeFactory.CreateQuestionDataOpenAnswerChange(this, id,  null));
                }
            }
            // A null value deletes the entry.
            if (value == null)
            {
                _openAnswers.Remove(id);
            }
            else
            {
                _openAnswers[id] = value;
            }
        }

        public IEnumerable<KeyValuePair<String, String>> OpenAnswers
        {
            get
            {
                // Returns only entries whose key, after its first dash, names a selected code, so
                // "Q1-7" appears only while code 7 is selected. A key without a dash is parsed
                // whole, and int.Parse throws if that part is not an integer.
                return _openAnswers == null ? Enumerable.Empty<KeyValuePair<String, String>>() : _openAnswers.Where(answer => _codes.ContainsKey(
                    int.Parse(answer.Key.Substring(answer.Key.IndexOf('-') + 1), CultureInfo.InvariantCulture)));
            }
        }

        public QuestionDataType DataType
        {
            get { return QuestionDataType.Codes; }
        }

        public string OrderedAnswers
        {
            get
            {
                return _orderedAnswers;
            }
        }

        public void SetOrderedAnswers(string orderedAnswers, IChangeHistory changeHistory)
        {
            if (changeHistory != null)
            {
                // The old order, possibly null, is recorded before it is replaced.
                changeHistory.Add(_changeFactory.CreateQuestionDataAnswerOrderChange(this, _orderedAnswers));
            }
            _orderedAnswers = orderedAnswers;
        }

        public void SetDisplayOrder(IEnumerable<int> displayOrder)
        {
            // Not recorded in history. For example, {3, 1, 2} is stored as "3,1,2".
            DisplayOrder = String.Join(",", displayOrder);
        }

        public string JavaScriptRepresentation
        {
            get
            {
                // The codes are joined with semicolons and placed into the DefineCodes format.
                return String.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineCodes
                    , String.Join(";", Codes));
            }
        }
    }
}
