/*
 * Answers questions about an InterviewData's answer list through linear scans that compare ids and
 * values case-insensitively, matching on either an answer's id or its value. An answer id is read
 * as a question id that may be followed by a dash and a suffix, so several helpers compare only
 * the part before the first dash. Most methods treat a null InterviewData as having no answers and
 * return false, null or zero. The class holds no state and is registered as a singleton, so one
 * instance serves every caller.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    [Binding(typeof(ICurrentAnswerHelper), Behavior = BindingBehavior.Singleton)]
    internal class CurrentAnswerHelper : ICurrentAnswerHelper
    {
        /// <summary>
        /// Compares the id with answer values, not answer ids, so it reports whether any answer's
        /// value equals the category id; the first match ends the scan.
        /// </summary>
        public bool DetermineIfCategoryIsChecked(string id, InterviewData current)
        {
            if (current == null)
            {
                return false;
            }
            foreach (var answ in current.Answers)
            {
                if (String.Compare(answ.Value, id, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public string FindAnswerValue(string answerId, InterviewData current)
        {
            if (current == null)
            {
                return null;
            }
            foreach (Answer answ in current.Answers)
            {
                if (String.Compare(answ.AnswerId, answerId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return answ.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Ids ending in "open" are skipped. For ids ending in "button" the raw value is returned.
        /// For other ids, single-select and numeric questions return the text after the first dash
        /// of the value, so "3-5" yields "5" and a value without a dash yields an empty string.
        /// </summary>
        public string FindAnswerValueStartingWithId(string answerId, InterviewData current, QuickCodeQuestionType questionType)
        {
            foreach (Answer answ in current.Answers)
            {
                if (answ.AnswerId.StartsWith(answerId, StringComparison.OrdinalIgnoreCase) && !answ.AnswerId.EndsWith("open", StringComparison.OrdinalIgnoreCase))
                {
                    if (answ.AnswerId.EndsWith("button", StringComparison.OrdinalIgnoreCase))
                    {
                        return answ.Value;
                    }
                    else
                    {
                        bool isCodeForSelect = questionType == QuickCodeQuestionType.QSingleSelect || 
                                               questionType == QuickCodeQuestionType.QNumeric;
                        return isCodeForSelect ? new Regex("^[^-]*-(.*)$").Match(answ.Value).Groups[1].Value : answ.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// If the exact check fails, this falls back to the part of each answer id before its first
        /// dash, so "q1" counts as present when only "q1-2" was stored.
        /// </summary>
        public bool IsRequiredAnswerPresent(string answerId, InterviewData current)
        {
            if(FindAnswerValue(answerId, current) != null) // Simple and fast check
            {
                return true;
            }

            if (current == null)
            {
                return false;
            }

            foreach (var actualAnswer in
                from answ in current.Answers 
                let actualAnswer = answ.AnswerId 
                let dashIndex = actualAnswer.IndexOf('-')
                where dashIndex != -1 
                select actualAnswer.Substring(0, dashIndex) 
                    into actualAnswer 
                    where String.Compare(actualAnswer, answerId, StringComparison.OrdinalIgnoreCase) == 0 
                    select actualAnswer)
            {
                // One match is enough, so the loop returns on its first element.
                return true;
            }

            return false;
        }

        public bool AnswerValuePresent(string value, InterviewData current)
        {
            return AnswerValueId(value, current) != null;
        }

        public string AnswerValueId(string value, InterviewData current)
        {
            if (current == null)
            {
                return null;
            }
            foreach (Answer answ in current.Answers)
            {
                if (String.Compare(answ.Value, value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return answ.AnswerId;
                }
            }
            return null;            
        }

        /// <summary>
        /// A null id counts every answer. Otherwise an answer counts only when its id up to the
        /// first dash equals id, so "q1" counts "q1-2" and "Q1" but not "q10-1". When excluding,
        /// ids containing "-open" after position zero are skipped first.
        /// </summary>
        public int AnswerCount(string id, InterviewData current, bool excludeCategoryOpenAnswers)
        {
            int count = 0;
            if (current == null)
            {
                return count;
            }
            foreach(var answ in current.Answers)
            {
                if (answ.AnswerId.IndexOf("-open", StringComparison.Ordinal) > 0 && excludeCategoryOpenAnswers)
                {
                    continue;
                }
                if (id != null)
                {
                    int index = answ.AnswerId.IndexOf('-');
                    string str = index > 0 ? answ.AnswerId.Substring(0, index) : answ.AnswerId;
                    if (String.Compare(str, id, StringComparison.OrdinalIgnoreCase) != 0)
                        continue;
                }

                count++;
            }

            return count;
        }
    }
}
