// Stands in for the questionnaire compiler: writes a QuickCode (.qck) file, the exact counterpart
// of the interview engine's reader. Layout: header block, template (New) block, the questionnaire's
// blocks, variable table block, end-of-file block. Each block is an Int32 length, then an Int16
// block type (enum value - 1), an Int32 line number and the block's contents. Numbers are
// little-endian; strings are an Int32 count of UTF-16 code units and the code units.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace QuickCodeWriter
{
    public static class QuickCodeFileWriter
    {
        public const string QuickCodeVersion = "1.0";
        public const string ParserVersion = "1.0";

        public static byte[] Write(QuestionnaireDescription questionnaire)
        {
            var blocks = new MemoryStream();
            var body = new BinaryWriter(blocks, Encoding.Unicode);

            WriteBlock(body, BlockType.New, 0, w => WriteIntegerArgument(w, 0));
            foreach (var item in questionnaire.Items)
            {
                WriteItem(body, item);
            }
            var variableTableOffset = blocks.Length;
            WriteBlock(body, BlockType.VariableTable, 0, w => { });
            WriteBlock(body, BlockType.EndOfFile, 0, w => { });

            // The header's offset is read as: offset + (position just after it, counted from the
            // start of the header's contents) + 4 = absolute position of the variable table.
            var header = new MemoryStream();
            var headerContents = new BinaryWriter(header, Encoding.Unicode);
            headerContents.Write(0); // parser id
            WriteString(headerContents, QuickCodeVersion);
            WriteString(headerContents, questionnaire.SourceFileName);
            var positionAfterOffset = 2 + 4 + header.Length + 4;
            var headerLength = 2 + 4 + header.Length + 4 + 4 + 2 * ParserVersion.Length;
            var variableTablePosition = 4 + headerLength + variableTableOffset;
            headerContents.Write((int)(variableTablePosition - positionAfterOffset - 4));
            WriteString(headerContents, ParserVersion);

            var file = new MemoryStream();
            var writer = new BinaryWriter(file, Encoding.Unicode);
            WriteBlock(writer, BlockType.Header, 0, w => w.Write(header.ToArray()));
            writer.Write(blocks.ToArray());
            return file.ToArray();
        }

        public static void WriteFile(QuestionnaireDescription questionnaire, string path)
        {
            File.WriteAllBytes(path, Write(questionnaire));
        }

        private static void WriteItem(BinaryWriter writer, ItemDescription item)
        {
            switch (item)
            {
                case QuestionDescription question:
                    WriteQuestion(writer, question);
                    break;
                case ConditionDescription condition:
                    WriteBlock(writer, BlockType.If, condition.Line, w =>
                    {
                        WriteIntegerArgument(w, 0);
                        // The condition "Q<n> = <code>" in evaluation order: question, code,
                        // operator; the expression is stored last argument first.
                        WriteExpression(w, new Action<BinaryWriter>[]
                        {
                            a => { a.Write((byte)ArgumentType.QuestionNumber); a.Write(condition.QuestionNumber); },
                            a => WriteIntegerArgument(a, condition.Code),
                            a => { a.Write((byte)ArgumentType.Command); a.Write((int)ExpressionOperator.Code); }
                        });
                        foreach (var inner in condition.Items)
                        {
                            WriteItem(w, inner);
                        }
                    });
                    break;
                case EndDescription end:
                    WriteBlock(writer, BlockType.End, end.Line, w => { });
                    break;
                default:
                    throw new ArgumentException("Unknown item " + item.GetType().Name, nameof(item));
            }
        }

        private static void WriteQuestion(BinaryWriter writer, QuestionDescription question)
        {
            var options = QuestionnaireItemOptions.None;
            if (question.MultipleAnswers)
                options |= QuestionnaireItemOptions.MultipleAnswer;
            if (question.AnswerOptional)
                options |= QuestionnaireItemOptions.NoAnswerAllowed;

            WriteBlock(writer, BlockType.Question, question.Line, w =>
            {
                w.Write(question.Number);
                w.Write((short)question.Type);
                w.Write((long)options);
                w.Write(question.Position);
                w.Write(question.Length);
                w.Write(question.Fraction);
                // A multiple answer field holds one column a code: code n sets column n to 1.
                w.Write((int)(question.MultipleAnswers ? FieldOptions.Multiple | FieldOptions.NumericCoding : FieldOptions.None));

                WriteText(w, BlockType.Text, question.Text, question.Line);
                if (question.Minimum.HasValue)
                    WriteBlock(w, BlockType.Min, question.Line, r => WriteFloatArgument(r, question.Minimum.Value));
                if (question.Maximum.HasValue)
                    WriteBlock(w, BlockType.Max, question.Line, r => WriteFloatArgument(r, question.Maximum.Value));
                foreach (var category in question.Categories)
                {
                    WriteBlock(w, BlockType.Response, question.Line, r =>
                    {
                        WriteString(r, category.Code.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        WriteText(r, BlockType.Text, category.Text, question.Line);
                        WriteString(r, category.Code.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        WriteString(r, string.Empty);
                        r.Write((long)(category.Exclusive ? QuestionnaireItemOptions.NotMultiple : QuestionnaireItemOptions.None));
                    });
                }
            });
        }

        /// <summary>A text block holding one simple text block.</summary>
        private static void WriteText(BinaryWriter writer, BlockType blockType, string text, int line)
        {
            WriteBlock(writer, blockType, line, w =>
                WriteBlock(w, BlockType.SimpleText, line, s =>
                {
                    s.Write((byte)0);
                    WriteString(s, text ?? string.Empty);
                }));
        }

        private static void WriteExpression(BinaryWriter writer, IReadOnlyList<Action<BinaryWriter>> argumentsInEvaluationOrder)
        {
            var expression = new MemoryStream();
            var expressionWriter = new BinaryWriter(expression, Encoding.Unicode);
            for (var i = argumentsInEvaluationOrder.Count - 1; i >= 0; i--)
            {
                argumentsInEvaluationOrder[i](expressionWriter);
            }
            writer.Write((byte)ArgumentType.Expression);
            writer.Write((int)expression.Length);
            writer.Write(expression.ToArray());
        }

        private static void WriteIntegerArgument(BinaryWriter writer, int value)
        {
            writer.Write((byte)ArgumentType.Integer);
            writer.Write(value);
        }

        private static void WriteFloatArgument(BinaryWriter writer, double value)
        {
            writer.Write((byte)ArgumentType.Float);
            writer.Write(value);
        }

        private static void WriteString(BinaryWriter writer, string text)
        {
            writer.Write(text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        private static void WriteBlock(BinaryWriter writer, BlockType blockType, int line, Action<BinaryWriter> writeContents)
        {
            var contents = new MemoryStream();
            var contentsWriter = new BinaryWriter(contents, Encoding.Unicode);
            contentsWriter.Write((short)((int)blockType - 1));
            contentsWriter.Write(line);
            writeContents(contentsWriter);
            writer.Write((int)contents.Length);
            writer.Write(contents.ToArray());
        }
    }
}
