/*
 * Defines one interview session. Setup and screen rendering return an InterviewResult, as does
 * each user action (start, ok, back, clear, pause, stop), which is handled from submitted
 * InterviewData. It combines the read-only interview context with settable identity such as
 * survey, ids and respondent key. It also carries para data, extensions, save and restore against
 * StateKey and Strategy, answer storage split into online and Capi paths, and data map rendering.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using Newtonsoft.Json.Linq;
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using TordeRia.Nfield.InterviewEngine.Interfaces;
    using global::Nfield.DataMap.EngineDataMap;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Interview context interface.
    /// </summary>
    public interface IInterview : IExtensibleObject<IInterview>, IInterviewContext
    {
        Task InitializeAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Produces the result for the current page without a user action, unlike the Handle
        /// methods, which take submitted InterviewData.
        /// </summary>
        Task<InterviewResult> RenderCurrentScreenAsync(
            CancellationToken cancellationToken);

        IInterviewStateKey StateKey { get; }

        InterviewRestoreStrategy Strategy { get; }

        string DomainId { get; set; }

        ISurvey Survey { get; set; }

        string InterviewId { get; set; }

        string InterviewerId { get; set; }

        SurveyLinkType InterviewType { get; set; }

        void SetRespondentKey(string respondentKey);

        string UrlLanguage { get; set; }

        void FillRespondentData(IDictionary<string, string[]> respondentData, bool updateVariables);

        void FillHandedOverRespondentData(IDictionary<string, string[]> respondentData);

        void ForceLanguage(string language);

        /// <summary>
        /// Each Handle method receives the submitted InterviewData and returns the InterviewResult
        /// for the next step.
        /// </summary>
        Task<InterviewResult> HandleStartAsync(InterviewData interviewData, CancellationToken cancellationToken);

        Task<InterviewResult> HandleOkAsync(InterviewData interviewData, CancellationToken cancellationToken);

        Task<InterviewResult> HandleBackAsync(InterviewData interviewData, CancellationToken cancellationToken);

        Task<InterviewResult> HandleClearAsync(InterviewData interviewData, CancellationToken cancellationToken);

        Task<InterviewResult> HandlePauseAsync(InterviewData interviewData, CancellationToken cancellationToken);

        Task<InterviewResult> HandleStopAsync(InterviewData interviewData, CancellationToken cancellationToken);

        /// <summary>Saves the interview's state and stops it.</summary>
        Task<InterviewResult> SaveBackupAndExitAsync(InterviewData interviewData, CancellationToken cancellationToken);

        /// <summary>Saves the interview's resume data and pauses it, so it can be resumed later.</summary>
        Task<InterviewResult> SaveResumableBackupAndExitAsync(InterviewData interviewData, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the other handlers, timeout takes no submitted data and returns no
        /// InterviewResult.
        /// </summary>
        Task HandleTimeoutAsync(CancellationToken cancellationToken);

        DateTime LastActivity { get; }

        /// <summary>
        /// Ends the interview synchronously with a SystemResponseCode, such as TimedOut or
        /// SystemError, plus an error text, and returns the result directly.
        /// </summary>
        InterviewResult EndWithReason(SystemResponseCode reason, string errorText);

        string CurrentLanguage { get; }

        bool IsTest { get; }

        bool IsFinal { get; }

        bool IsActive { get; }

        void SetActive();

        JObject ParaData { get; }

        /// <summary>
        /// Generic lookups by extension type; the interface also inherits IExtensibleObject, which
        /// holds an extension collection.
        /// </summary>
        TExtension GetExtension<TExtension>();
        TExtension GetContextExtension<TExtension>();

        string StartId { get; set; }

        Task SaveAsync(CancellationToken cancellationToken);

        Task SaveResumeDataAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Takes a strategy (from state or from resume data), a purpose and a resume ETag, and
        /// reports success as a bool.
        /// </summary>
        Task<bool> RestoreAsync(
            InterviewRestoreStrategy restoreStrategy,
            InterviewRestorePurpose restorePurpose,
            long resumeFromETag,
            CancellationToken cancellationToken);

        Task CleanupStateAsync(bool always, CancellationToken cancellationToken);

        /// <summary>
        /// Online storage works directly or through a retrievable StorableOnlineInterviewData,
        /// while the Capi path also has a call to delete its temporary data.
        /// </summary>
        Task StoreDataOnlineAsync(CancellationToken cancellationToken);

        Task<StorableOnlineInterviewData> GetInterviewDataAsync(CancellationToken cancellationToken);

        Task StoreDataCapiAsync(CancellationToken cancellationToken);

        Task DeleteTempCapiInterviewDataAsync(CancellationToken cancellationToken);

        event EventHandler<QuestionAnsweredEventArgs> QuestionAnsweredEventHandler;

        /// <summary>
        /// Sets a named JSON property on the ParaData object; keys such as the EngineParaDataTypes
        /// constants are strings.
        /// </summary>
        void AddOrUpdateParaData(string propertyName, JToken value);

        /// <summary>
        /// These two checks match the two restore strategies: saved state, or resume data at a
        /// given ETag.
        /// </summary>
        Task<bool> IsStateAvailableAsync(CancellationToken cancellationToken);

        Task<bool> IsResumeDataAvailableAsync(long resumeFromETag, CancellationToken cancellationToken);

        CurrentPageType CurrentPageType { get; }

        /// <summary>
        /// Yields engine variables as an async stream, the output that goes with
        /// EngineMode.DataMap.
        /// </summary>
        IAsyncEnumerable<EngineVariable> RenderDataMapAsync(CancellationToken cancellationToken);

        // Just for testing purpose.
        int CurrentLineNumber { get; }
    }
}
