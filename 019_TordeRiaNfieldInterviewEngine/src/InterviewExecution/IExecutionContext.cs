/*
 * Declares per-interview execution state: respondent and interviewer identity, the survey, styles,
 * template and theme names, timing values and the end reason, plus a set of extension objects.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IExecutionContext
    {
        string RespondentKey { get; }
        string InterviewerId { get; }
        ISurvey Survey { get; }
        IEnumerable<Style> Styles { get; set; }
        bool IsRightToLeft { get; }
        InterviewEndReason InterviewEndReason { get; set; }
        string TemplateName { get; set; }
        string ThemeName { get; set; }
        string MakeFullTemplateName(string template);
        int SecondsFromPreviousContacts { get; set; }
        DateTime InterviewStartTime { get; set; }
        int InterviewDuration { get; }
        void RegisterExtension(object extension);
        /// <summary>
        /// Lookup goes by generic type argument, while registration and removal take plain objects.
        /// </summary>
        TExtension GetExtension<TExtension>();
        void RemoveExtension(object oldExtension);
        void ClearExtensions();
    }
}
