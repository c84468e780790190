/*
 * Read view of one question, built from a list of stored answers. The constructor parses the
 * answers once and skips order answers and open-answer entries. Non-code questions take the value
 * of the answer whose id equals the question id. Code questions collect every parsed code and keep
 * the text of the largest code as the value. Codes, Value, TextValue, Count and HasCode then read
 * those parsed fields.
 */
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class QuestionDataForInterviewData : IQuestionData
    {
        private readonly List<int> _codes;
        private string _value;
        /// <summary>
        /// Starts at -1, so only codes of 0 or more replace _value.
        /// </summary>
        private int _maxCode = -1;

        public QuestionDataForInterviewData(string id, QuestionDataType dataType, IEnumerable<Answer> answers)
        {
            Ensure.ArgumentNotNull(id, "id");
            Id = id;
            DataType = dataType;
            _codes = new List<int>();
            _value = string.Empty;

            if (answers != null)
            {
                FillData(answers);
            }
        }

        private void FillData(IEnumerable<Answer> answers)
        {
            int value;
            foreach (var answer in answers)
            {
                // "-open" must appear after the first character of the id, and the comparison
                // ignores case.
                if (answer.IsOrderAnswer() || (answer.AnswerId.IndexOf("-open", System.StringComparison.OrdinalIgnoreCase) > 0))
                {
                    continue;
                }
                if (DataType != QuestionDataType.Codes)
                {
                    // Matching ignores case. When several answers match, the last one wins, and
                    // numeric values are also added as codes.
                    if (!answer.AnswerId.Equals(Id, System.StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    _value = answer.Value;
                    if (int.TryParse(_value, out value))
                    {
                        _codes.Add(value);
                    }
                    continue;
                }
                
                var valueString = answer.Value;

                // Button answers carry the bare code. Other answers look like "Q1-3" and lose
                // everything up to the first dash. A dash at index 0, or no dash, skips the
                // answer.
                var isButton = answer.AnswerId.IndexOf("-button", System.StringComparison.OrdinalIgnoreCase) > 0;

                if (!isButton)
                {
                    var questionIndex = valueString.IndexOf('-');
                    if (questionIndex <= 0)
                    {
                        continue;
                    }
                    valueString = valueString.Substring(questionIndex + 1);
                }

                if (!int.TryParse(valueString, out value))
                    continue;

                // Every parsed code is kept, duplicates included, but _value changes only for a
                // new maximum. For example, "Q1-3", "Q1-7" and "Q1-5" give codes 3, 7, 5 and the
                // value "7".
                _codes.Add(value);
                
                if (value <= _maxCode)
                    continue;
                
                _maxCode = value;
                _value = valueString;
            }
        }

        public string Id { get; private set; }

        public void AddCode(int code, IChangeHistory changeHistory)
        {
            throw new System.NotImplementedException();
        }

        public void RemoveCode(int code, IChangeHistory changeHistory)
        {
            throw new System.NotImplementedException();
        }

        public bool HasCode(int code)
        {
            return _codes.Contains(code);
        }

        public IEnumerable<int> Codes
        {
            get
            {
                return _codes;
            }
        }

        public double Value
        {
            get
            {
                // Parses with the invariant culture and NumberStyles.Any. Text that is not a
                // number gives 0.
                var value = double.TryParse(_value, NumberStyles.Any, CultureInfo.InvariantCulture, out double numValue);
                return value ? numValue : 0;
            }
        }

        public void SetValue(double value, IChangeHistory changeHistory)
        {
            throw new System.NotImplementedException();
        }

        public string TextValue
        {
            get
            {
                return _value;
            }
        }

        public void SetTextValue(string value, IChangeHistory changeHistory)
        {
            throw new System.NotImplementedException();
        }

        public bool Empty
        {
            get
            {
                // Empty follows the value text, not the code list.
                return string.IsNullOrEmpty(_value);
            }
        }

        public int Count
        {
            get
            {
                // Falls back to 1 for a non-empty, non-numeric value. For example, a text answer
                // "yes" has no codes and a Count of 1.
                return _codes.Count > 0 ? _codes.Count : (Empty ? 0 : 1);
            }
        }

        public void Clear(IChangeHistory changeHistory)
        {
            throw new System.NotImplementedException();
        }

        public void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButton)
        {
            throw new System.NotImplementedException();
        }

        public bool KeepData
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public void SetOpenAnswer(string id, string value, IChangeHistory changeHistory)
        {
            throw new System.NotImplementedException();
        }

        public IEnumerable<KeyValuePair<string, string>> OpenAnswers
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public IField RecordPosition
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public QuestionDataType DataType { get; private set; }

        public string OrderedAnswers
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public void SetOrderedAnswers(string orderedAnswers, IChangeHistory changeHistory)
        {
            throw new System.NotImplementedException();
        }

        public string DisplayOrder
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public void SetDisplayOrder(IEnumerable<int> displayOrder)
        {
            throw new System.NotImplementedException();
        }

        public string JavaScriptRepresentation
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
    }
}
