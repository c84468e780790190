/*
 * Turns interview answers into fixed-width character records, encoded as UTF-16 bytes.
 * CreateURecords writes each non-empty code, numeric or text answer into one space-filled line at
 * its 1-based record position, dispatching through PutItemInRecord. CreateORecords emits one
 * shorter record per open-text answer. InitializeORecordDefinition works out where the position,
 * length, optional code and answer fields go, and CreateORecord lays them out after the interview
 * number and a zero sub-survey number. Numbers are right-aligned and zero-padded, and they lose
 * their leftmost digits when too wide; the instance keeps no state beyond what its constructor
 * sets.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using TordeRia.Nfield.InterviewEngine.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine.QuickCode;

    [Binding(typeof(IOldDataFactory), Behavior = BindingBehavior.Singleton)]
    internal class OldDataFactory : IOldDataFactory
    {
        /// <summary>
        /// Per-record layout for one open answer: the column and width of the answer's data field,
        /// the optional code, and the record fields these values are written into.
        /// </summary>
        private class ORecordDefinition
        {
            /// <summary>
            /// Null when the open-answer key has no numeric suffix; then no code field is written.
            /// </summary>
            public int? Code;

            public int CodePosition;

            public int CodeLength;

            public IField Position;

            public IField Length;

            public IField PutCode;

            public IField Answer;

            /// <summary>
            /// Set when the position or width is too large for the narrow fields, switching to
            /// ten-column fields and a '*' marker.
            /// </summary>
            public bool NewDataFormat;

            public bool HasCode
            {
                get
                {
                    return this.Code.HasValue;
                }
            }
        }

        private readonly IQuestionDataFactory _questionDataFactory;

        private readonly IFieldFactory _fieldFactory;

        private readonly IQuestionData _interviewNumber;

        private readonly IQuestionData _subSurveyNumber;

        public OldDataFactory(IQuestionDataFactory questionDataFactory, IFieldFactory fieldFactory)
        {
            Ensure.ArgumentNotNull(questionDataFactory, "questionDataFactory");
            Ensure.ArgumentNotNull(fieldFactory, "fieldFactory");

            this._questionDataFactory = questionDataFactory;
            this._fieldFactory = fieldFactory;
            // The interview number goes in columns 1-8 and the sub-survey number in columns 9-10;
            // positions given to CreateField are 1-based.
            var field = this._fieldFactory.CreateField(1, 8, 0, FieldOptions.None);
            this._interviewNumber = this._questionDataFactory.CreateQuestionDataValue("N", field);
            field = this._fieldFactory.CreateField(9, 2, 0, FieldOptions.None);
            this._subSurveyNumber = this._questionDataFactory.CreateQuestionDataValue("S", field);
        }

        private static void PutIntValueItemInRecord(IQuestionData item, int value, char[] record)
        {
            // Converts the 1-based field position to an array index. The number is right-aligned
            // in the field: for length 3, 7 becomes "007", -5 becomes "-05" because the sign takes
            // a column, and 12345 becomes "345".
            int transferPosition = item.RecordPosition.Position - 1;
            int sourcePosition = 0;
            int length = item.RecordPosition.Length;

            if (value < 0)
            {
                record[transferPosition++] = '-';
                length--;
                value = -value;
            }

            var valueText = value.ToString(CultureInfo.InvariantCulture);
            // Left-pads with zeros, shrinking the remaining width, until the digits exactly fill
            // it.
            for (; valueText.Length < length; length--)
            {
                record[transferPosition++] = '0';
            }

            

            // When there are too many digits, the leading ones are skipped so only the rightmost
            // digits that fit are copied.
            if (valueText.Length > length)
            {
                sourcePosition = valueText.Length - length;
            }

            for (; sourcePosition < valueText.Length; )
            {
                record[transferPosition++] = valueText[sourcePosition++];
            }
        }

        private static void PutCodesItemInRecord(IQuestionData item, char[] record)
        {
            // The field is zero-filled first; position then moves one back so that a 1-based code
            // c lands at index position + c.
            int position = item.RecordPosition.Position - 1;
            for (int i = 0; i < item.RecordPosition.Length; i++)
            {
                record[position + i] = '0';
            }

            position--;
            foreach (int code in item.Codes)
            {
                // Without the NumericCoding option the field holds a single code as a number, so
                // only the first code is written and the loop stops.
                if ((item.RecordPosition.Options & FieldOptions.NumericCoding) == FieldOptions.None)
                {
                    PutIntValueItemInRecord(item, code, record);
                    break;
                }

                // With NumericCoding each code is a flag column: for position 20, length 5 and
                // codes 2 and 4 the field reads "01010". Codes outside 1..Length are dropped.
                if ((code > 0) && (code <= item.RecordPosition.Length))
                {
                    record[position + code] = '1';
                }
            }
        }

        private static void PutNumericItemInRecord(IQuestionData item, char[] record)
        {
            // Whole numbers of up to nine digits fit an int and go through the integer writer.
            if ((item.RecordPosition.Fraction == 0) && (item.RecordPosition.Length <= 9))
            {
                PutIntValueItemInRecord(item, (int)item.Value, record);
                return;
            }

            int transferPosition = item.RecordPosition.Position - 1;
            int sourcePosition = 0;

            int length = item.RecordPosition.Length;
            var value = item.Value;
            if (value < 0)
            {
                record[transferPosition++] = '-';
                length--;
                value = -value;
            }
            
            // Fixed-point text with Fraction decimals, for example "F2" turns 3.5 into "3.50".
            var format = string.Format(CultureInfo.InvariantCulture, "F{0}", item.RecordPosition.Fraction);
            var valueText = value.ToString(format, CultureInfo.InvariantCulture);
            // The decimal point is in the text but is never written, so the width is widened by
            // one to allow for it. For length 5, fraction 2 and value 3.5 the field gets "00350",
            // with the decimal point implied.
            if (item.RecordPosition.Fraction > 0)
            {
                length += 1;
            }

            for (; valueText.Length < length;)
            {
                record[transferPosition++] = '0';
                length--;
            }
            
            if (valueText.Length > length)
            {
                sourcePosition = valueText.Length - length;
            }

            for (; sourcePosition < valueText.Length;)
            {
                // The decimal point is skipped, leaving only digits in the record.
                if (valueText[sourcePosition] != '.')
                {
                    record[transferPosition++] = valueText[sourcePosition++];
                }
                else
                {
                    sourcePosition++;
                }
            }
        }

        private static void PutTextItemInRecord(IQuestionData item, string value, char[] record)
        {
            // Carriage returns are dropped and line feeds become spaces, so the answer cannot
            // break the record line.
            value = value.Replace("\r", string.Empty).Replace("\n", " ");

            // Longer text is cut to the field width; shorter text leaves the rest of the field as
            // it was, which is spaces in freshly built records.
            int length = Math.Min(value.Length, item.RecordPosition.Length);
            int position = item.RecordPosition.Position - 1;
            for (int i = 0; i < length; i++)
            {
                record[position + i] = value[i];
            }
        }

        internal static void PutItemInRecord(IQuestionData item, char[] record)
        {
            // Empty items write nothing, so their columns keep the record's initial spaces.
            if (item.Empty)
            {
                return;
            }

            // Data types other than codes, numeric and text are left out of the record.
            switch (item.DataType)
            {
                case QuestionDataType.Codes:
                    PutCodesItemInRecord(item, record);
                    break;
                case QuestionDataType.Numeric:
                    PutNumericItemInRecord(item, record);
                    break;
                case QuestionDataType.Text:
                    PutTextItemInRecord(item, item.TextValue, record);
                    break;
            }
        }

        private static int? GetCodeFromId(string id)
        {
            // The code is the integer after the first '-' of the key: "Q1-3" gives 3, while "Q1",
            // "-3" or a non-numeric suffix give null.
            int n = id.IndexOf('-');
            int code;
            if ((n > 0) && int.TryParse(id.Substring(n + 1), out code))
            {
                return code;
            }

            return null;
        }

        private byte[] CreateORecord(IQuestionData interviewId, IQuestionData data, string key, string value)
        {
            var oRecordDefinition = this.InitializeORecordDefinition(data, key, value);
            var record = CreateORecord(oRecordDefinition, interviewId, value);
            return Encoding.Unicode.GetBytes(record);
        }

        private ORecordDefinition InitializeORecordDefinition(IQuestionData data, string key, string value)
        {
            // By default the code addresses the item's whole data field.
            var oRecordDefinition = new ORecordDefinition { Code = GetCodeFromId(key), CodePosition = data.RecordPosition.Position, CodeLength = data.RecordPosition.Length };
            // For flag-coded fields, a code in range narrows the layout to that code's single
            // column with value 1: position 20 and code 3 become position 22, length 1, code 1.
            if (oRecordDefinition.HasCode
                && ((data.RecordPosition.Options & FieldOptions.NumericCoding) != FieldOptions.None)
                && (oRecordDefinition.Code.Value > 0)
                && (oRecordDefinition.Code.Value <= data.RecordPosition.Length))
            {
                oRecordDefinition.CodePosition += oRecordDefinition.Code.Value - 1;
                oRecordDefinition.CodeLength = 1;
                oRecordDefinition.Code = 1;
            }

            // Positions from 100000 or widths from 1000 no longer fit the five- and three-column
            // fields, so ten-column fields at columns 12 and 22 are used instead.
            oRecordDefinition.NewDataFormat = (oRecordDefinition.CodePosition >= 100000) || (oRecordDefinition.CodeLength >= 1000);
            if (oRecordDefinition.NewDataFormat)
            {
                oRecordDefinition.Position = this._fieldFactory.CreateField(12, 10, 0, FieldOptions.None);
                oRecordDefinition.Length = this._fieldFactory.CreateField(22, 10, 0, FieldOptions.None);
            }
            else
            {
                oRecordDefinition.Position = this._fieldFactory.CreateField(11, 5, 0, FieldOptions.None);
                oRecordDefinition.Length = this._fieldFactory.CreateField(16, 3, 0, FieldOptions.None);
            }

            // The code field follows the length field directly and is as wide as the data field.
            // The answer starts one column after whatever precedes it, leaving a blank separator;
            // in the narrow layout with a one-column code, the code is at column 19 and the answer
            // at column 21.
            if (oRecordDefinition.HasCode)
            {
                oRecordDefinition.PutCode = this._fieldFactory.CreateField(
                    oRecordDefinition.Length.Position + oRecordDefinition.Length.Length, oRecordDefinition.CodeLength, 0, FieldOptions.None);
                oRecordDefinition.Answer = this._fieldFactory.CreateField(
                    oRecordDefinition.PutCode.Position + oRecordDefinition.CodeLength + 1, value.Length, 0, FieldOptions.None);
            }
            else
            {
                oRecordDefinition.Answer = this._fieldFactory.CreateField(
                    oRecordDefinition.Length.Position + oRecordDefinition.Length.Length + 1, value.Length, 0, FieldOptions.None);
            }
            return oRecordDefinition;
        }

        private char[] CreateORecord(ORecordDefinition oRecordDefinition, IQuestionData interviewId, string value)
        {
            // The buffer is sized to end exactly where the answer ends and starts as all spaces.
            var currRecord = new string(' ', oRecordDefinition.Answer.Position - 1 + value.Length).ToCharArray();

            PutIntValueItemInRecord(this._interviewNumber, (int)interviewId.Value, currRecord);

            PutIntValueItemInRecord(this._subSurveyNumber, 0, currRecord);

            if (oRecordDefinition.NewDataFormat)
            {
                // Index 10 is column 11, which the wide position field starting at column 12 does
                // not use; it marks the wide layout.
                currRecord[10] = '*';
            }

            // These items named X only carry field positions for the writers.
            var item = this._questionDataFactory.CreateQuestionDataValue("X", oRecordDefinition.Position);
            PutIntValueItemInRecord(item, oRecordDefinition.CodePosition, currRecord);

            item = this._questionDataFactory.CreateQuestionDataValue("X", oRecordDefinition.Length);
            PutIntValueItemInRecord(item, oRecordDefinition.CodeLength, currRecord);

            if (oRecordDefinition.HasCode)
            {
                item = this._questionDataFactory.CreateQuestionDataValue("X", oRecordDefinition.PutCode);
                PutIntValueItemInRecord(item, oRecordDefinition.Code.Value, currRecord);
            }

            // Keeps the separator column just before the answer blank.
            currRecord[oRecordDefinition.Answer.Position - 2] = ' ';

            item = this._questionDataFactory.CreateQuestionDataValue("X", oRecordDefinition.Answer);
            PutTextItemInRecord(item, value, currRecord);

            // Trailing spaces are trimmed, including those left when the answer was shortened or
            // ended in blanks.
            return new string(currRecord).TrimEnd().ToCharArray();
        }

        public IEnumerable<byte[]> CreateURecords(IInterviewQuestionData data)
        {
            // One space-filled line as wide as MaxPosition; each item writes only its own columns.
            var record = Enumerable.Repeat(' ', data.MaxPosition).ToArray();
            foreach (var item in data.Data)
            {
                PutItemInRecord(item, record);
            }

            var resultBytes = Encoding.Unicode.GetBytes(record);
            // Exactly one record is yielded.
            yield return resultBytes;
        }

        public IEnumerable<byte[]> CreateORecords(IInterviewQuestionData data)
        {
            // Without an InterviewId item no O records are produced. The method is an iterator, so
            // nothing is built until it is enumerated.
            var interviewId = data.Find("InterviewId");
            foreach (var item in data.Data)
            {
                var stringAnswers = item.OpenAnswers;

                if ((interviewId != null) && (stringAnswers != null))
                {
                    // Each open answer's key selects the code, and its value becomes the answer
                    // text.
                    foreach (var stringAnswer in stringAnswers)
                    {
                        yield return this.CreateORecord(interviewId, item, stringAnswer.Key, stringAnswer.Value);
                    }
                }
            }
        }
    }
}
