// Stands in for a compiled survey: the one sample questionnaire the survey-server stand-in serves
// and the engine's tests run.
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace QuickCodeWriter
{
    public static class SampleQuestionnaire
    {
        /// <summary>
        /// Q1 single choice; Q2 multiple choice with an exclusive "None of these"; Q3 open text,
        /// asked only when Q1 is 1; Q4 a number from 18 to 99; then the end.
        /// </summary>
        public static QuestionnaireDescription Create()
        {
            var questionnaire = new QuestionnaireDescription { SourceFileName = "sample.odin" };

            var q1 = new QuestionDescription { Line = 1, Number = 1, Type = QuickCodeQuestionType.Codes, Text = "Do you own a tablet?", Position = 61, Length = 1 };
            q1.Categories.Add(new CategoryDescription(1, "Yes"));
            q1.Categories.Add(new CategoryDescription(2, "No"));
            questionnaire.Items.Add(q1);

            var q2 = new QuestionDescription { Line = 5, Number = 2, Type = QuickCodeQuestionType.Codes, Text = "Which brands do you know?", MultipleAnswers = true, Position = 62, Length = 4 };
            q2.Categories.Add(new CategoryDescription(1, "Brand A"));
            q2.Categories.Add(new CategoryDescription(2, "Brand B"));
            q2.Categories.Add(new CategoryDescription(3, "Brand C"));
            q2.Categories.Add(new CategoryDescription(4, "None of these", exclusive: true));
            questionnaire.Items.Add(q2);

            var condition = new ConditionDescription { Line = 11, QuestionNumber = 1, Code = 1 };
            condition.Items.Add(new QuestionDescription { Line = 12, Number = 3, Type = QuickCodeQuestionType.Open, Text = "What do you use your tablet for?", Position = 66, Length = 40 });
            questionnaire.Items.Add(condition);

            questionnaire.Items.Add(new QuestionDescription { Line = 15, Number = 4, Type = QuickCodeQuestionType.Number, Text = "How old are you?", Position = 106, Length = 2, Minimum = 18, Maximum = 99 });
            questionnaire.Items.Add(new EndDescription { Line = 17 });

            return questionnaire;
        }
    }
}
