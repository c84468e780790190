// The host's part for the engine tests: the survey and the services a host hands the engine
// through EngineOptions, kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SurveyLinkType = TordeRia.Nfield.SurveyLinkType;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace Engine.Tests
{
    /// <summary>
    /// The survey the engine runs in the tests. Only the questionnaire comes from the caller and
    /// everything else is fixed. Of all the storing calls, only CAPI answer data is kept, in
    /// StoredData, so tests can read what the engine stored.
    /// </summary>
    internal sealed class TestSurvey : ISurvey
    {
        public TestSurvey(IQuestionnaire questionnaire) { Questionnaire = questionnaire; }
        public string Id => "sample";
        public long ETag => 1;
        public string DomainId => "domain";
        public string ParentSurveyId => null;
        public TimeSpan InterviewSessionTimeout => TimeSpan.FromHours(1);
        public IQuestionnaire Questionnaire { get; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public InterviewChannel Channel => InterviewChannel.Capi;
        public InterviewOrientation DefaultOrientation { get; set; }
        public string UnavailableButtonsDefinition => string.Empty;
        public IEnumerable<MediaFileLink> MediaFileLinks => new MediaFileLink[0];
        public string QuotaStructure => null;
        public string QuotaVersion => null;
        public bool AllowOnlyKnownRespondents => false;
        /// <summary>
        /// StoreDataCapiAsync appends one entry per call, in call order. Nothing ever clears it, so
        /// a survey shared by several interviews collects all of their data.
        /// </summary>
        public List<IInterviewAnswerData> StoredData { get; } = new List<IInterviewAnswerData>();

        public void AddQuickCode(byte[] quickCodeData) { }
        public void Load() { }
        public void AddTranslation(string language, string id, string translation) { }
        public string Relocation(string relocationId, IEnumerable<KeyValuePair<string, string>> sampleRecord) => string.Empty;
        public bool IsInterviewAutomatedStoringEnabled() => false;
        /// <summary>
        /// Language and link type are ignored: buttons and error messages always carry the
        /// definition's default text, so tests see the default wording.
        /// </summary>
        public Button GetLocalizedButton(ButtonDefinition button, string language, SurveyLinkType linkType) => new Button { Name = button.Name, Text = button.DefaultText };
        public ErrorMessage GetLocalizedErrorMessage(ErrorMessageDefinition errorMessage, string language, SurveyLinkType linkType) => new ErrorMessage { Id = errorMessage.Id, MessageFormat = errorMessage.DefaultMessageFormat };
        public Task<IEnumerable<KeyValuePair<string, string>>> GetSampleRecordAsync(string interviewId, string respondentKey, SurveyLinkType interviewType, CancellationToken cancellationToken) => Task.FromResult<IEnumerable<KeyValuePair<string, string>>>(new KeyValuePair<string, string>[0]);
        /// <summary>
        /// Creating a record answers like fetching one: an empty record. A new respondent and a
        /// known one therefore look alike to the engine.
        /// </summary>
        public Task<IEnumerable<KeyValuePair<string, string>>> CreateSampleRecordAsync(string interviewId, string respondentKey, SurveyLinkType interviewType, CancellationToken cancellationToken) => GetSampleRecordAsync(interviewId, respondentKey, interviewType, cancellationToken);
        public Task StoreDataCapiAsync(string interviewId, int interviewNumber, IInterviewAnswerData interviewAnswerData, IEnumerable<KeyValuePair<string, string>> changesToSampleRecord, int reason, IEnumerable<string> referencedRecordings, string lastRuntimeId, CancellationToken cancellationToken)
        {
            StoredData.Add(interviewAnswerData);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Temporary CAPI data, online data, audit log and para data are discarded, so tests cannot
        /// read any of them back.
        /// </summary>
        public Task StoreTempCapiInterviewDataAsync(IResumeData interviewResumeData, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task DeleteTempCapiInterviewDataAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StoreDataOnlineAsync(StorableOnlineInterviewData storableData, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StoreAuditLogAsync(AuditLogEntry auditLogEntry, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StoreParaDataAsync(JObject paraData, int interviewNumber, CancellationToken cancellationToken) => Task.CompletedTask;
    }

    /// <summary>Interview state kept in memory, per state type and interview.</summary>
    internal sealed class MemoryStateStorage : IInterviewStateStorageStrategy
    {
        /// <summary>
        /// Keyed by state type, survey id and interview id. ConcurrentDictionary keeps concurrent
        /// engine calls from corrupting the map.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte[]> _states = new ConcurrentDictionary<string, byte[]>();
        /// <summary>
        /// For survey "sample" and interview "i1", a state of type T is stored under "T/sample/i1".
        /// </summary>
        private static string Key(StateType type, IInterviewStateKey key) => $"{type}/{key.SurveyId}/{key.InterviewId}";
        /// <summary>
        /// The array itself is kept and the metadata is dropped. Saving again under the same key
        /// replaces the earlier state.
        /// </summary>
        public Task SaveDataAsync(StateType stateType, IInterviewStateKey stateKey, byte[] interviewState, InterviewStateMetadata metadata, CancellationToken cancellationToken) { _states[Key(stateType, stateKey)] = interviewState; return Task.CompletedTask; }
        /// <summary>
        /// Returns null when nothing was saved under the key, which is how an absent state reaches
        /// the engine.
        /// </summary>
        public Task<byte[]> RetrieveDataAsync(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken) => Task.FromResult(_states.TryGetValue(Key(stateType, stateKey), out var state) ? state : null);
        /// <summary>
        /// Deleting a key that was never saved does nothing.
        /// </summary>
        public Task DeleteAsyncForType(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken) { _states.TryRemove(Key(stateType, stateKey), out _); return Task.CompletedTask; }
        public Task<bool> ExistsAsync(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken) => Task.FromResult(_states.ContainsKey(Key(stateType, stateKey)));
    }

    /// <summary>
    /// A single object serves as every host service the engine asks for. Each member does nothing,
    /// reports nothing or returns an empty or null result.
    /// </summary>
    internal sealed class HostServices : ISoundRecorder, IStopwatch, IStopwatchFactory, ILogger, IQuotaOvershootCalculator, IPerformanceMeter, IOrientationProvider, ILfqListAccessor, IRequestExecutor, IInterviewingMetrics, IInterviewingMetricsLimits, IExternalDataAccessor
    {
        /// <summary>
        /// Time runs from construction, and Elapsed is in seconds.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _stopwatch = System.Diagnostics.Stopwatch.StartNew();
        public double Elapsed => _stopwatch.Elapsed.TotalSeconds;
        public void Restart() => _stopwatch.Restart();
        /// <summary>
        /// Every stopwatch is a new instance, so its time starts when it is created and does not
        /// depend on this one. The context is ignored.
        /// </summary>
        public IStopwatch CreateStopWatch(InterviewAuditLogState context) => new HostServices();
        /// <summary>
        /// The same logger serves every context, and all messages are discarded.
        /// </summary>
        public ILogger ForContext(Type context) => this;
        public void Information(string information) { }
        public void Warning(string warning) { }
        public void Error(string warning) { }
        public Task ExecuteAsync(int position, int length, string argument, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task UndoExecuteAsync(int position, int length, string action, CancellationToken cancellationToken) => Task.CompletedTask;
        /// <summary>
        /// Never reports an overshoot, so quotas never stop an interview here.
        /// </summary>
        public Task<(bool hasOvershoot, string overshootMessage)> HasOvershootAsync(IInterviewContext interviewContext, IEnumerable<KeyValuePair<string, string>> sampleRecord, CancellationToken cancellationToken) => Task.FromResult((false, (string)null));
        public Task InitializeAsync(string path, string brand, string model, string version, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StartAsync(string id, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task HaltAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public void Dispose() { }
        public Task SetRequiredOrientationAsync(InterviewOrientation orientation, bool immediate, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task ApplyRequiredOrientationAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        /// <summary>
        /// An empty level list rather than null.
        /// </summary>
        public Task<LfqListResult> GetListAsync(IInterviewContext interviewContext, string variableName, IEnumerable<KeyValuePair<string, string>> sampleVariableValues, CancellationToken cancellationToken) => Task.FromResult(new LfqListResult { Levels = new string[0] });
        /// <summary>
        /// The request description, the response and the external data all come back as null, so
        /// the engine sees null from each of these calls.
        /// </summary>
        public Task<IRequestDescription> GetRequestAsync(IInterviewContext interviewContext, string requestName, Func<string, string> variableValueCallback, CancellationToken cancellationToken) => Task.FromResult<IRequestDescription>(null);
        public Task<ResponseData> ExecuteRequestAsync(IRequestDescription requestDescription, CancellationToken cancellationToken) => Task.FromResult<ResponseData>(null);
        public Task<IExternalData> GetDataAsync(IInterviewContext interviewContext, string userQuery, CancellationToken cancellationToken) => Task.FromResult<IExternalData>(null);
        /// <summary>
        /// The limits are this object. Every threshold is the type's maximum, so no measured value
        /// can exceed the log, warn or kill limits.
        /// </summary>
        public IInterviewingMetricsLimits Limits => this;
        public int BlockExecutionCountLog => int.MaxValue;
        public int BlockExecutionCountWarn => int.MaxValue;
        public int BlockExecutionCountKill => int.MaxValue;
        public int ExpensiveBlockExecutionCountLog => int.MaxValue;
        public int ExpensiveBlockExecutionCountWarn => int.MaxValue;
        public int ExpensiveBlockExecutionCountKill => int.MaxValue;
        public int DeserializationSizeLog => int.MaxValue;
        public int DeserializationSizeWarn => int.MaxValue;
        public int DeserializationSizeKill => int.MaxValue;
        public int StateRetrievalTimeLog => int.MaxValue;
        public int StateRetrievalTimeWarn => int.MaxValue;
        public int StateRetrievalTimeKill => int.MaxValue;
        public int ExpressionInstructionCountLog => int.MaxValue;
        public int ExpressionInstructionCountWarn => int.MaxValue;
        public int ExpressionInstructionCountKill => int.MaxValue;
        public int InterviewStateSizeLog => int.MaxValue;
        public int InterviewStateSizeWarn => int.MaxValue;
        public int InterviewStateSizeKill => int.MaxValue;
        public int SerializationSizeLog => int.MaxValue;
        public int SerializationSizeWarn => int.MaxValue;
        public int SerializationSizeKill => int.MaxValue;
        public long SurveyMemorySizeLog => long.MaxValue;
        public long SurveyMemorySizeWarn => long.MaxValue;
        public long SurveyMemorySizeKill => long.MaxValue;
        /// <summary>
        /// Recorded metrics are discarded.
        /// </summary>
        public Task RecordBlockExecutionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task RecordExpensiveBlockExecutionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task RecordDeserializationSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task RecordStateRetrievalTimeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task RecordExpressionInstructionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task RecordInterviewStateSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task RecordSerializationSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task RecordSurveyMemorySizeAsync(IInterviewContext interviewContext, long size, CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
