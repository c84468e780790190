/*
 * Holds one interview question's answer in three forms and records each edit as an undoable change
 * item. The forms are free text, a number or a single button code. Each mutator takes an optional
 * change history. When the history is non-null, the mutator first adds a change item built by the
 * injected change factory and holding the prior state. When it is null, nothing is recorded. The
 * three change classes undo an edit by calling the matching setter again with a null history, so
 * undoing never records new changes. The parameterless constructors serve protobuf deserialization
 * and resolve the change factory statically, because the factory itself is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;
using SimpleInjector;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{

    /// <summary>
    /// Reference tracking lets one question data instance, shared by many change items, deserialize
    /// back into a single object.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    internal class QuestionDataValueChange : ChangeItemBase, IChange
    {
        [ProtoMember(1)]
        private readonly IQuestionData _questionData;
        [ProtoMember(2)]
        private readonly double _value;
        [ProtoMember(3)]
        private readonly bool _valueValid;

        public QuestionDataValueChange() { }

        /// <summary>
        /// Captures the state before an edit. valueValid false means the question had no number, so
        /// undo clears it instead of restoring value.
        /// </summary>
        internal QuestionDataValueChange(IQuestionData questionData, double value, bool valueValid)
        {
            Ensure.ArgumentNotNull(questionData, "questionData");
            _questionData = questionData;
            _value = value;
            _valueValid = valueValid;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_valueValid == false)
            {
                _questionData.Clear(null); // Do not record this as a change
            }
            else
            {
                _questionData.SetValue(_value, null);  // Do not record this as a change
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Two changes count as the same item when they are of this type and refer to questions
        /// with equal Id. This matches ItemHash, so both work for dictionary-based lookup.
        /// </summary>
        public override bool IsSameItem(IChange change)
        {
            var qdChange = change as QuestionDataValueChange;
            return qdChange != null && qdChange._questionData.Id == _questionData.Id;
        }

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInDictionary(this);
        }

        /// <summary>
        /// Combines the type hash with the question Id hash, so equal items from IsSameItem share a
        /// hash.
        /// </summary>
        public override int ItemHash => GetType().GetHashCode() ^ _questionData.Id.GetHashCode();
    }

    [ProtoContract(AsReferenceDefault = true)]
    internal class QuestionDataTextChange : ChangeItemBase, IChange
    {
        [ProtoMember(1)]
        private readonly IQuestionData _questionData;
        [ProtoMember(2)]
        private readonly string _value;

        public QuestionDataTextChange() { }

        /// <summary>
        /// value is the previous text, which may be null when the question was empty. Undo writes
        /// it back as is.
        /// </summary>
        internal QuestionDataTextChange(IQuestionData questionData, string value)
        {
            Ensure.ArgumentNotNull(questionData, "questionData");
            _questionData = questionData;
            _value = value;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A null value restores the empty state, since SetTextValue assigns null directly.
            _questionData.SetTextValue(_value, null);
            return Task.CompletedTask;
        }

        public override bool IsSameItem(IChange change)
        {
            var qdChange = change as QuestionDataTextChange;
            return qdChange != null && qdChange._questionData.Id == _questionData.Id;
        }

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInDictionary(this);
        }

        public override int ItemHash => GetType().GetHashCode() ^ _questionData.Id.GetHashCode();
    }

    [ProtoContract(AsReferenceDefault = true)]
    internal class QuestionDataOpenAnswerChange : ChangeItemBase, IChange
    {
        [ProtoMember(1)]
        private readonly IQuestionData _questionData;
        [ProtoMember(2)]
        private readonly string _id;
        [ProtoMember(3)]
        private readonly string _value;

        public QuestionDataOpenAnswerChange() { }

        /// <summary>
        /// id is stored next to the question so that several open answers of one question stay
        /// distinct. IsSameItem compares it too.
        /// </summary>
        internal QuestionDataOpenAnswerChange(IQuestionData questionData, string id, string value)
        {
            Ensure.ArgumentNotNull(questionData, "questionData");
            _questionData = questionData;
            _id = id;
            _value = value;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _questionData.SetOpenAnswer(_id, _value, null);
            return Task.CompletedTask;
        }

        public override bool IsSameItem(IChange change)
        {
            var qdChange = change as QuestionDataOpenAnswerChange;
            return qdChange != null && qdChange._questionData.Id == _questionData.Id && qdChange._id == _id;
        }

        /// <summary>
        /// Unlike the other two change types, this one does not override ItemHash and is looked up
        /// in the change stack rather than the dictionary.
        /// </summary>
        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInChangeStack(this);
        }
    }


    /// <summary>
    /// Text answer that keeps either a main value or an open answer. _holdsButton marks a value
    /// that came from a button, which changes DataType to Codes.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    internal class QuestionDataText : IQuestionData
    {
        [ProtoMember(1)]
        internal string _value;
        [ProtoMember(2)]
        private string _id;
        [ProtoMember(3)]
        internal string _openAnswer;
        [ProtoMember(4)]
        private bool _onlyOpenAnswers;
        [ProtoMember(5)]
        private bool _holdsButton;
        [ProtoMember(6)]
        public IField RecordPosition { get; private set; }
        [ProtoMember(7)]
        private string _orderedAnswers;

        readonly IChangeFactory _changeFactory;

        public QuestionDataText()
        {
            _changeFactory = ProtobufDeserializationStatic.Resolver.Resolve<IChangeFactory>();
        }

        /// <summary>
        /// Sets only the id and leaves the change factory and RecordPosition unset.
        /// </summary>
        public QuestionDataText(string id)
        {
            Ensure.ArgumentNotNull(id, "id");
            _id = id;
        }

        /// <summary>
        /// When onlyOpenAnswers is true, non-button answers passed to SetAnswerValue go to the open
        /// answer instead of the main value.
        /// </summary>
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

        #region ICode Members

        public void AddCode(int code, IChangeHistory changeHistory)
        {
            // A code is stored as its invariant decimal text, so AddCode(7) makes the value "7".
            SetTextValue(code.ToString(CultureInfo.InvariantCulture), changeHistory);
        }

        public void RemoveCode(int code, IChangeHistory changeHistory)
        {
            // not allowed
        }

        public bool HasCode(int code)
        {
            // Compares through Value, which yields 0 for unparsable text.
            return _value != null && Math.Abs(Value - code) < double.Epsilon;
        }

        public IEnumerable<int> Codes
        {
            get
            {
                var list = new List<int>();
                int codeValue;
                // Only whole-number text gives a code: "12" yields [12], while "12.5" or null
                // yield an empty list.
                if (_value != null && int.TryParse(_value, out codeValue))
                    list.Add(codeValue);
                return list;
            }
        }

        #endregion

        #region IValue Members

        public double Value
        {
            get
            {
                double d;
                // Unparsable or missing text reads as 0, so callers cannot tell "abc" from "0" by
                // this property.
                if (_value == null || double.TryParse(_value, NumberStyles.Number, CultureInfo.InvariantCulture, out d) == false)
                    return 0;
                return d;
            }
        }

        public void SetValue(double value, IChangeHistory changeHistory)
        {
            // "F0" rounds to a whole number, so SetValue(3.6) stores "4".
            SetTextValue(value.ToString("F0", CultureInfo.InvariantCulture), changeHistory);
        }

        #endregion

        #region ITextValue Members

        public string TextValue
        {
            // Falls back to the open answer and then to the empty string, so it never returns
            // null.
            get { return _value ?? _openAnswer ?? String.Empty; }
        }

        public void SetTextValue(string value, IChangeHistory changeHistory)
        {
            // Reset before the early returns, so even an unrecorded no-op clears the button flag.
            _holdsButton = false;
            if (changeHistory != null)
            {
                // Don't record unnecessary changes
                if (value == null && _value == null) return;
                // Equal strings under ordinal comparison are not recorded, for example "a" to "a".
                // "a" to "A" is recorded.
                if (value != null && _value != null &&
                    value.Equals(_value, StringComparison.Ordinal)) return;

                // Stores the old _value, which undo passes back to SetTextValue.
                changeHistory.Add(_changeFactory.CreateQuestionDataTextChange(this, _value));
            }
            _value = value;
        }

        #endregion

        #region ICount Members

        public bool Empty
        {
            // Only null counts as empty. An empty string is not Empty, yet Count is 0 for it.
            get { return _value == null; }
        }

        public int Count
        {
            get { return !String.IsNullOrEmpty(_value) ? 1 : 0; }
        }

        #endregion

        #region IMutableData Members

        public void Clear(IChangeHistory changeHistory)
        {
            _holdsButton = false;
            SetTextValue(null, changeHistory);
        }

        #endregion

        public void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButton)
        {
            // Button answers always go to the main value. When onlyOpenAnswers is set, typed
            // answers become the open answer.
            if (!isButton && _onlyOpenAnswers)
            {
                SetOpenAnswer(null, value, changeHistory);
            }
            else
            {
                SetTextValue(value, changeHistory);
                // Set after SetTextValue, because SetTextValue resets the flag to false.
                _holdsButton = isButton;
            }
        }

        public bool KeepData
        {
            get { return false; }
        }

        public string OrderedAnswers { get { return _orderedAnswers; } }

        public void SetOrderedAnswers(string orderedAnswers, IChangeHistory changeHistory)
        {
            // Recorded every time a history is given, even when the order does not change.
            if (changeHistory != null)
            {
                changeHistory.Add(_changeFactory.CreateQuestionDataAnswerOrderChange(this, _orderedAnswers));
            }
            _orderedAnswers = orderedAnswers;
        }

        public void SetOpenAnswer(string id, string value, IChangeHistory changeHistory)
        {
            // Clears the main value first, so TextValue then falls through to the open answer.
            SetTextValue(null, changeHistory);
            if (changeHistory != null)
            {
                // Keyed by this question's own _id, not by the id argument.
                changeHistory.Add(_changeFactory.CreateQuestionDataOpenAnswerChange(this, _id, _openAnswer));
            }
            _openAnswer = value;
        }

        public IEnumerable<KeyValuePair<string, string>> OpenAnswers
        {
            get
            {
                var openAnswers = new List<KeyValuePair<string, string>>();

                if (!string.IsNullOrEmpty(_openAnswer))
                    openAnswers.Add(new KeyValuePair<string, string>(_id, _openAnswer));
                
                return openAnswers;
            }
        }

        public QuestionDataType DataType => _holdsButton ? QuestionDataType.Codes : QuestionDataType.Text;

        public string DisplayOrder { get; private set; }
        public void SetDisplayOrder(IEnumerable<int> displayOrder)
        {
            // Joins the indices with commas, so [3, 1, 2] becomes "3,1,2". It is not recorded in
            // the history. It also carries no ProtoMember here, so it is not serialized.
            DisplayOrder = string.Join(",", displayOrder);
        }

        public string JavaScriptRepresentation => string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineText, TextValue);
    }


    /// <summary>
    /// Numeric answer. _valueValid separates "no answer" from a stored 0. RecordPosition.Fraction
    /// sets how many decimals the text form shows.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    internal class QuestionDataValue : IQuestionData
    {
        [ProtoMember(1)]
        internal double _value;
        [ProtoMember(2)]
        internal bool _valueValid;
        [ProtoMember(3)]
        private string _id;
        [ProtoMember(4)]
        internal string _openAnswer;
        /// <summary>
        /// Protobuf member numbers skip 5, and the existing numbers must stay fixed to keep stored
        /// data readable.
        /// </summary>
        [ProtoMember(6)]
        public IField RecordPosition { get; private set; }
        [ProtoMember(7)]
        private string _orderedAnswers;
        [ProtoMember(8)]
        private bool _holdsButton;

        readonly IChangeFactory _changeFactory;

        public QuestionDataValue()
        {
            _changeFactory = ProtobufDeserializationStatic.Resolver.Resolve<IChangeFactory>();
        }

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

        #region ICode Members

        public void AddCode(int code, IChangeHistory changeHistory)
        {
            SetValue(code, changeHistory);
        }

        public void RemoveCode(int code, IChangeHistory changeHistory)
        {
            // Clears only when the stored value matches the code. Other codes leave the answer
            // unchanged.
            if (HasCode(code))
                Clear(changeHistory);
        }

        public bool HasCode(int code)
        {
            return _valueValid && Math.Abs(code - _value) < double.Epsilon;
        }

        public IEnumerable<int> Codes
        {
            get
            {
                var list = new List<int>();
                // The cast truncates toward zero, so a value of 3.7 reports code 3.
                if (_valueValid)
                    list.Add((int)_value);
                return list;
            }
        }

        #endregion

        #region IValue Members

        public double Value
        {
            get
            {
                double d;
                // Parses the formatted text rather than _value, so the result is rounded to
                // Fraction decimals. With Fraction 1, 3.456 reads as 3.5. An empty answer gives
                // "", which fails to parse and leaves d at 0.
                double.TryParse(TextValue,
                    NumberStyles.Number, CultureInfo.InvariantCulture, out d);
                return d;
            }
        }

        public void SetValue(double value, IChangeHistory changeHistory)
        {
            _holdsButton = false;
            // Records and assigns only when there was no value or the new one differs by at least
            // double.Epsilon. Setting 3 over a valid 3 changes nothing apart from the button flag.
            if (!_valueValid || Math.Abs(_value - value) >= double.Epsilon)
            {
                if (changeHistory != null)
                    changeHistory.Add(_changeFactory.CreateQuestionDataValueChange(this, _value, _valueValid));

                _valueValid = true;
                _value = value;
            }
        }

        #endregion

        #region ITextValue Members

        public string TextValue
        {
            get
            {
                // Without a record position or a valid value the text is empty.
                if (RecordPosition == null || !_valueValid)
                {
                    return "";
                }
                // Builds a format such as "F2" from Fraction, so 3.5 with Fraction 2 becomes
                // "3.50".
                string formatString = string.Format(CultureInfo.InvariantCulture, "F{0}", RecordPosition.Fraction);
                return _value.ToString(formatString, CultureInfo.InvariantCulture);
            }
        }

        public void SetTextValue(string value, IChangeHistory changeHistory)
        {
            double d;
            // Text that does not parse as an invariant number clears the answer, for example "abc"
            // or null.
            if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                SetValue(d, changeHistory);
            else
                Clear(changeHistory);
        }

        #endregion

        #region ICount Members

        public bool Empty
        {
            get { return _valueValid == false; }
        }

        public int Count
        {
            get { return _valueValid != false ? 1 : 0; }
        }

        #endregion

        #region IMutableData Members

        public void Clear(IChangeHistory changeHistory)
        {
            _holdsButton = false;
            // Clearing an already empty answer records nothing.
            if (_valueValid != false)
            {
                if (changeHistory != null)
                    changeHistory.Add(_changeFactory.CreateQuestionDataValueChange(this, _value, true));
                _valueValid = false;
            }
        }


        #endregion

        public string OrderedAnswers
        {
            get { return _orderedAnswers; }
        }

        public void SetOrderedAnswers(string orderedAnswers, IChangeHistory changeHistory)
        {
            if (changeHistory != null)
            {
                changeHistory.Add(_changeFactory.CreateQuestionDataAnswerOrderChange(this, _orderedAnswers));
            }
            _orderedAnswers = orderedAnswers;
        }

        public void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButton)
        {
            // The flag is set after SetTextValue, which resets it.
            SetTextValue(value, changeHistory);
            _holdsButton = isButton;

        }

        public bool KeepData
        {
            get { return false; }
        }

        public void SetOpenAnswer(string id, string value, IChangeHistory changeHistory)
        {
            if (changeHistory != null)
            {
                changeHistory.Add(_changeFactory.CreateQuestionDataOpenAnswerChange(this, _id, _openAnswer));
            }
            _openAnswer = value;
        }

        public IEnumerable<KeyValuePair<string, string>> OpenAnswers
        {
            get
            {
                var openAnswers = new List<KeyValuePair<string, string>>();

                // Unlike the text variant, an empty-string open answer is still listed, and only
                // null is skipped.
                if (_openAnswer != null)
                    openAnswers.Add(new KeyValuePair<string, string>(_id, _openAnswer));

                return openAnswers;
            }
        }

        public QuestionDataType DataType => _holdsButton ? QuestionDataType.Codes : QuestionDataType.Numeric;

        public string DisplayOrder { get; private set; }
        public void SetDisplayOrder(IEnumerable<int> displayOrder)
        {
            DisplayOrder = string.Join(",", displayOrder);
        }

        public string JavaScriptRepresentation => string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineNumber, Value);
    }

    /// <summary>
    /// Single button answer. IsButtonAnswer tells whether _code holds a real selection. Value is -1
    /// and TextValue is empty while there is none.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    internal class QuestionDataUseButton : IQuestionData
    {
        [ProtoMember(1)]
        private readonly string _id;
        [ProtoMember(2)]
        internal int _code;

        readonly IChangeFactory _changeFactory;

        public QuestionDataUseButton()
        {
            _changeFactory = ProtobufDeserializationStatic.Resolver.Resolve<IChangeFactory>();
        }

        public QuestionDataUseButton(string id, IField recordPosition, IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(id, "id");
            Ensure.ArgumentNotNull(recordPosition, "recordPosition");
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _id = id;
            RecordPosition = recordPosition;
            _changeFactory = changeFactory;
        }

        public string Id
        {
            get { return _id; }
        }

        [ProtoMember(3)]
        public IField RecordPosition { get; private set; }

        #region IValue Members

        public double Value => IsButtonAnswer ? _code : -1;

        #endregion

        #region ITextValue Members

        /// <summary>
        /// Formats _code with the current culture, unlike the other variants, which use the
        /// invariant culture.
        /// </summary>
        public string TextValue => IsButtonAnswer ? _code.ToString() : string.Empty;

        #endregion

        #region ICount Members

        public bool Empty => IsButtonAnswer == false;

        #endregion

        public bool KeepData => false;

        public IEnumerable<KeyValuePair<string, string>> OpenAnswers => Enumerable.Empty<KeyValuePair<string, string>>();

        public QuestionDataType DataType => QuestionDataType.UseButtons;

        public int Count => IsButtonAnswer ? 1 : 0;

        public string OrderedAnswers
        {
            get { throw new NotImplementedException("Not needed"); }
        }

        public string JavaScriptRepresentation
        {
            get { throw new NotImplementedException("Not needed"); }
        }

        public IEnumerable<int> Codes => new List<int> { _code };

        public void AddCode(int code, IChangeHistory changeHistory)
        {
            // Selecting the already selected code is a no-op and is not recorded.
            if (IsButtonAnswer && _code == code)
                return;
            _code = code;
            IsButtonAnswer = true;
            if (changeHistory != null)
            {
                // The change item is built from the new code passed in, not from the previous one.
                changeHistory.Add(_changeFactory.CreateQuestionDataCodeChange(this, code, true));
            }
        }

        [ProtoMember(4)]
        public string DisplayOrder { get; private set; }
        [ProtoMember(5)]
        public bool IsButtonAnswer { get; private set; }

        /// <summary>
        /// Sets the state directly and records nothing. When isButtonOrMulti is true, int.Parse
        /// throws on text that is not an integer.
        /// </summary>
        public void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButtonOrMulti)
        {
            IsButtonAnswer = isButtonOrMulti;

            if (!isButtonOrMulti)
                return;
            
            _code = int.Parse(value);
        }

        public void SetTextValue(string value, IChangeHistory changeHistory)
        {
            // The old answer is cleared and recorded first, and a replacement is added only if
            // value parses. "abc" leaves the question empty.
            Clear(changeHistory);
            int code;
            if (Int32.TryParse(value, out code))
                AddCode(code, changeHistory);
        }

        public void SetValue(double value, IChangeHistory changeHistory)
        {
            Clear(changeHistory);
            // The cast truncates, so 4.9 selects code 4.
            AddCode((int)value, changeHistory);
        }

        public void SetDisplayOrder(IEnumerable<int> displayOrder)
        {
            throw new NotImplementedException();
        }

        public void SetOpenAnswer(string id, string value, IChangeHistory changeHistory)
        {
            throw new NotImplementedException();
        }

        public void SetOrderedAnswers(string orderedAnswers, IChangeHistory changeHistory)
        {
            throw new NotImplementedException();
        }

        public void Clear(IChangeHistory changeHistory)
        {
            if (IsButtonAnswer)
            {
                if (changeHistory != null)
                    changeHistory.Add(_changeFactory.CreateQuestionDataValueChange(this, _code, true));
                IsButtonAnswer = false;
            }
        }

        public bool HasCode(int code) => IsButtonAnswer && _code == code;

        public void RemoveCode(int code, IChangeHistory changeHistory)
        {
        }
    }
}
