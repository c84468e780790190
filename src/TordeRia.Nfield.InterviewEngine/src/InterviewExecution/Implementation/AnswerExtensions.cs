/*
 * Extension methods that read meaning out of answer ids: which answers belong to a question, the
 * question part of an id, and whether an id marks an order or button answer.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Collections.Generic;
    using System.Linq;
    using System;

    internal static class AnswerExtensions
    {
        /// <summary>
        /// A null id returns every answer. Otherwise an id belongs when it equals id or continues
        /// with "-" or "f", so "Q1" matches "Q1", "Q1-3" and "Q1f2" but not "Q10".
        /// </summary>
        public static IEnumerable<Answer> FilterForContainer(this IEnumerable<Answer> answers, string id)
        {
            if (id == null)
            {
                return answers;
            }

            var startId1 = id + "-"; // Match for categorical with open answers.
            var startId2 = id + "f"; // Match for FE-question. 

            return
                answers.Where(
                    a =>
                        a.AnswerId.Equals(id, StringComparison.OrdinalIgnoreCase) ||
                        a.AnswerId.StartsWith(startId1, StringComparison.OrdinalIgnoreCase) ||
                        a.AnswerId.StartsWith(startId2, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Cuts at the first hyphen and then at the first "f" in either case, each only past
        /// position 0, so "Q1f2-3" gives "Q1".
        /// </summary>
        public static string SegmentId(this Answer answer)
        {
            var questionId = answer.AnswerId;

            var hyfenPosition = questionId.IndexOf('-');
            if (hyfenPosition > 0)
            {
                questionId = questionId.Substring(0, hyfenPosition);
            }

            var floatingElementPosition = questionId.IndexOf("f", StringComparison.OrdinalIgnoreCase);
            if (floatingElementPosition > 0)
            {
                questionId = questionId.Substring(0, floatingElementPosition);
            }

            return questionId;
        }


        /// <summary>
        /// True when the id's last character is a lowercase 'm'.
        /// </summary>
        public static bool IsOrderAnswer(this Answer answer)
        {
            return answer.AnswerId[answer.AnswerId.Length - 1] == 'm';
        }

        public static bool IsButtonAnswer(this Answer answer) => answer.AnswerId.EndsWith("-button", StringComparison.OrdinalIgnoreCase);
    }
}
