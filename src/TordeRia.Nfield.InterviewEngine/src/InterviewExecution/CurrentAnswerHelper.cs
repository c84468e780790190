/*
 * Answers queries over a list of recorded answers: whether a value or id is present, which values
 * belong to a question, and how many answers a question has. Ids and values are compared
 * case-insensitively with ordinal rules, and a null list counts as having no answers. The filters
 * read an answer id as a question id followed by suffixes such as "-<code>", "-open", "-m" or
 * "button".
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using DependencyInjection;
    using QuickCode;
    using System;

    [Binding(typeof(ICurrentAnswerHelper), Behavior = BindingBehavior.Singleton)]
    internal class CurrentAnswerHelper : ICurrentAnswerHelper
    {
        /// <summary>
        /// Compares id with each answer's Value, not its AnswerId.
        /// </summary>
        public bool DetermineIfCategoryIsChecked(
            string id,
            IEnumerable<Answer> answers)
        {
            if (answers == null)
            {
                return false;
            }

            foreach (var answer in answers)
            {
                if (string.Compare(answer.Value, id, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public string FindAnswerValue(string answerId, IEnumerable<Answer> answers)
        {
            if (answers == null)
            {
                return null;
            }

            foreach (var answer in answers)
            {
                if (string.Compare(answer.AnswerId, answerId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return answer.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Results are produced lazily. An answer qualifies when its id starts with answerId, does
        /// not end in "-m" or "-open", and the character after the prefix is not a digit. So "Q1"
        /// picks up "Q1" and "Q1-3" but not "Q10".
        /// </summary>
        public IEnumerable<string> FindAnswerValuesStartingWithId(
            string answerId, 
            IEnumerable<Answer> answers,
            QuickCodeQuestionType questionType)
        {
            if (answers == null)
            {
                yield break;
            }

            foreach (var answer in answers)
            {
                if (answer.AnswerId.StartsWith(answerId, StringComparison.OrdinalIgnoreCase) &&
                    !answer.AnswerId.EndsWith("-m", StringComparison.OrdinalIgnoreCase) &&
                    !answer.AnswerId.EndsWith("-open", StringComparison.OrdinalIgnoreCase))
                {
                    if (answer.AnswerId.Length == answerId.Length || !char.IsDigit(answer.AnswerId, answerId.Length))
                    {
                        // Button answers give their value unchanged. For Codes and Scale questions
                        // only the text after the value's first hyphen is kept: "Q1-3" yields "3",
                        // and a value without a hyphen yields an empty string.
                        if (answer.AnswerId.EndsWith("button", StringComparison.OrdinalIgnoreCase))
                        {
                            yield return answer.Value;
                        }
                        else
                        {
                            var checkCheckBoxQuestion =  questionType == QuickCodeQuestionType.Codes || questionType == QuickCodeQuestionType.Scale;

                            yield return checkCheckBoxQuestion ? Regex.Match(answer.Value, "^[^-]*-(.*)$").Groups[1].Value : answer.Value;
                        }
                    }
                }
            }
        }

        public bool IsRequiredAnswerPresent(string answerId, IEnumerable<Answer> answers)
        {
            if (answers == null)
            {
                return false;
            }

            // An exact id match is enough. Otherwise any answer id whose part before its first
            // hyphen equals answerId counts, so "Q1-3-open" satisfies "Q1". Ids with no hyphen
            // match only exactly.
            var value = FindAnswerValue(answerId, answers);
            if (value != null)
            {
                return true;
            }

            
            foreach (var existingAnswerId in answers.Select(a => a.AnswerId))
            {
                var answerIdDomain = existingAnswerId;
                var hyphenIndex = answerIdDomain.IndexOf('-');
                if (hyphenIndex != -1)
                {
                    answerIdDomain = answerIdDomain.Substring(0, hyphenIndex);
                    
                    if (string.Compare(answerIdDomain, answerId, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }

            }

            return false;
        }

        public bool AnswerValuePresent(string value, IEnumerable<Answer> answers)
        {
            return AnswerValueId(value, answers) != null;
        }

        /// <summary>
        /// Returns the id of the first answer whose value equals value, or null.
        /// </summary>
        public string AnswerValueId(string value, IEnumerable<Answer> answers)
        {
            if (answers == null)
            {
                return null;
            }

            foreach (var answer in answers)
            {
                if (string.Compare(answer.Value, value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return answer.AnswerId;
                }
            }

            return null;
        }

        public int AnswerCount(
            string id, 
            IEnumerable<Answer> answers, 
            bool excludeCategoryOpenAnswers)
        {
            if (answers == null)
            {
                return 0;
            }

            return GetAnswers(id, answers, excludeCategoryOpenAnswers).Count();
        }

        /// <summary>
        /// answers must not be null here; AnswerCount checks before calling. The "-m" test is
        /// case-sensitive. Open answers are excluded when "-open" appears after the first
        /// character. The query is deferred until enumerated.
        /// </summary>
        public IEnumerable<Answer> GetAnswers(
            string id,
            IEnumerable<Answer> answers,
            bool excludeCategoryOpenAnswers)
        {
            return answers.FilterForContainer(id).Where(
                a =>
                    !a.AnswerId.EndsWith("-m", StringComparison.Ordinal) &&
                    (!excludeCategoryOpenAnswers || !(a.AnswerId.IndexOf("-open", StringComparison.Ordinal) > 0)));
        }
    }
}
