/*
 * The central mutable state of one interview run: the interview, survey, interviewer and runtime
 * ids, styles, template and theme, timing values and Stopwatch3, orientation, current page and
 * block, and engine mode. It also acts as a registry for typed extensions and as an
 * IInterviewContext. It exposes the state provider used to persist that state.
 */
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// Inheriting IExtensibleObject from System.ServiceModel gives the context an Extensions
    /// collection, alongside the typed registry declared below.
    /// </summary>
    internal interface IExecutionContext : IExtensibleObject<IExecutionContext>, IInterviewContext
    {
        IInterview Interview { get; set; }
        ISurvey Survey { get; set; }
        string InterviewerId { get; set; }
        string LastRuntimeId { get; set; }
        SurveyLinkType InterviewType { get; set; }
        IEnumerable<Style> Styles { get; set; }
        bool IsRightToLeft { get; }
        SystemResponseCode InterviewEndReason { get; set; }
        string TemplateName { get; set; }
        string ThemeName { get; set; }
        string MakeFullTemplateName(string template);
        int SecondsFromPreviousContacts { get; set; }
        /// <summary>
        /// LastResumeTime is nullable, unlike the start and activity times, so the absence of a
        /// resume time can be represented.
        /// </summary>
        DateTime? LastResumeTime { get; set; }
        DateTime InterviewStartTime { get; set; }
        DateTime LastActivity { get; set; }
        int InterviewDuration { get; }

        /// <summary>
        /// Stopwatch3 is settable and Stopwatch3Current is read-only; IsStopwatch3 tells whether a
        /// variable slot, given by index and array index, refers to this stopwatch.
        /// </summary>
        double Stopwatch3 { get; set; }
        double Stopwatch3Current { get; }
        bool IsStopwatch3(int variableIndex, int arrayIndex);

        InterviewOrientation RequiredOrientation { get; set; }

        /// <summary>
        /// The extension registry is keyed by type argument; removal takes the old extension
        /// object, and ClearExtensions empties the registry.
        /// </summary>
        void RegisterExtension<TExtension>(object extension);

        TExtension GetExtension<TExtension>();
        void RemoveExtension<TExtension>(object oldExtension);
        void ClearExtensions();

        IStateProvider StateProvider { get; set; }

        CurrentPageType CurrentPageType { get; set; }
        void SetInterviewId(string interviewId);
        void SetRespondentKey(string respondentKey);
        IBlock CurrentBlock { get; set; }
        EngineMode EngineMode { get; set; }
    }
}
