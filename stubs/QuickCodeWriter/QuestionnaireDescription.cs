// Stands in for the questionnaire compiler's input: a plain description of a questionnaire that
// QuickCodeWriter turns into a .qck file.
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace QuickCodeWriter
{
    /// <summary>A questionnaire: its items in order, ending with an end item.</summary>
    public sealed class QuestionnaireDescription
    {
        public string SourceFileName { get; set; } = "questionnaire.odin";
        public List<ItemDescription> Items { get; } = new List<ItemDescription>();
    }

    public abstract class ItemDescription
    {
        /// <summary>The source line the item stands at.</summary>
        public int Line { get; set; }
    }

    /// <summary>A question with its text, record field, categories and range.</summary>
    public sealed class QuestionDescription : ItemDescription
    {
        public int Number { get; set; }
        public QuickCodeQuestionType Type { get; set; }
        public string Text { get; set; }
        public bool MultipleAnswers { get; set; }
        public bool AnswerOptional { get; set; }
        public int Position { get; set; }
        public int Length { get; set; }
        public int Fraction { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public List<CategoryDescription> Categories { get; } = new List<CategoryDescription>();
    }

    /// <summary>An answer category; an exclusive one cannot be given with other answers.</summary>
    public sealed class CategoryDescription
    {
        public CategoryDescription(int code, string text, bool exclusive = false)
        {
            Code = code;
            Text = text;
            Exclusive = exclusive;
        }

        public int Code { get; }
        public string Text { get; }
        public bool Exclusive { get; }
    }

    /// <summary>Items asked only when question <see cref="QuestionNumber"/> has answer <see cref="Code"/>.</summary>
    public sealed class ConditionDescription : ItemDescription
    {
        public int QuestionNumber { get; set; }
        public int Code { get; set; }
        public List<ItemDescription> Items { get; } = new List<ItemDescription>();
    }

    /// <summary>The end of the interview.</summary>
    public sealed class EndDescription : ItemDescription
    {
    }
}
