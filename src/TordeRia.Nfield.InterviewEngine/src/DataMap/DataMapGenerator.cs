using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nfield.DataMap.EngineDataMap;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.DataMap
{
    /// <summary>
    /// Datamap generator
    /// </summary>
    public static class DataMapGenerator
    {
        /// <summary>
        /// One engine is built once per process and shared by every call, so the options below
        /// apply to all data map runs.
        /// </summary>
        private static readonly Engine _engine = CreateEngine();

        /// <summary>
        /// Creates the data map asynchronous.
        /// </summary>
        /// <param name="quickCode">The quick code.</param>
        /// <param name="language">The language.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public static async Task<IAsyncEnumerable<EngineVariable>> CreateDataMapAsync(
            byte[] quickCode,
            string language,
            CancellationToken cancellationToken)
        {
            // A fresh id per call keeps each run's questionnaire apart from other runs on the
            // shared engine. The ETag is simply fixed at 1.
            string surveyId = System.Guid.NewGuid().ToString();
            long surveyETag = 1;
            var survey = new DataMapSurvey() { Id = surveyId, ETag = surveyETag };
#pragma warning disable CA2000 // Dispose objects before losing scope
            // The questionnaire is not disposed here because the survey keeps using it for the
            // rest of the run.
            var quickCodeQuestionnaire = _engine.QuestionnaireFactory.CreateQuestionnaire(surveyId, surveyETag, quickCode);
#pragma warning restore CA2000 // Dispose objects before losing scope
            survey.Questionnaire = quickCodeQuestionnaire;

            IInterview interview = _engine.InterviewFactory.CreateInterview();
            interview.Survey = survey;
            interview.UrlLanguage = language;
            await interview.InitializeAsync(CancellationToken.None);
            // Must run after InitializeAsync, which sets up the variable table and value helper,
            // and before SetActive, so that execution already sees sample values as
            // answer-dependent.
            SetSampleDataVariablesToInterviewDependent(interview);
            interview.SetActive();

            // The sequence is returned unenumerated. Rendering and cancellation happen as the
            // caller iterates.
            return interview.RenderDataMapAsync(cancellationToken);
        }

        private static Engine CreateEngine()
        {
            var engine = new Engine();
            engine.Initialize(CreateDatamapEngineOptions());

            return engine;
        }

        /// <summary>
        /// Sets variable to interview dependent.
        /// This fixes answer optimization, if varible is no set to IB it is actually a fake question
        /// </summary>
        /// <param name="interview"></param>
        private static void SetSampleDataVariablesToInterviewDependent(IInterview interview)
        {
            var references = interview.Survey.Questionnaire.VariableTable;
            var variableValues = interview.GetContextExtension<IVariableValuesHelper>();
            // The loop index is the variable number passed to SetVariableValue, so it must match
            // the variable table's order.
            for (int i = 0; i < references.Count; i++)
            {
                // Only scalar sample variables are marked. Array sample variables keep whatever
                // value initialization gave them.
                if (references[i].IsSampleData && !references[i].IsArray())
                {
                    // Element 0 is the single value of a scalar. Without this mark, branches on
                    // sample data would be optimized as if their value were known.
                    variableValues.SetVariableValue(i, 0, Variable.InterviewDependentValue, false);
                }
            }
        }

        /// <summary>
        /// Creates the data-map engine options.
        /// Some settings are disabled, because they are not needed for data-map.
        /// </summary>
        /// <returns></returns>
        internal static EngineOptions CreateDatamapEngineOptions()
        {
            // If we are in DataMap mode, we can provide dummy implementations of the properties
            // because the data-map generation relies on a set of predefined values, and no dependency on the interview/subject
            // So for instance, reqeusts will provide a mock result, but they are not doneAsync, etc..
            EngineOptions options = new EngineOptions
            {
                SoundRecorder = null,
                Logger = new Logger(), // Logger is still needed to avoid exceptions, but we won't use it
                Stopwatch = new Stopwatch(), // DataMap does not rely on time measurements, so we can use a dummy implementation
                StopwatchFactory = new StopwatchFactory(),
                QuotaOvershootCalculator = null,
                PerformanceMeter = new PerformanceMeter(), // DataMap does not rely on performance metrics, so we can use a dummy implementation
                InterviewingMetrics = new InterviewingMetrics(), // DataMap does not rely on interview metrics, so we can use a dummy implementation
                OrientationProvider = new OrientationProvider(),
                InterviewStateStorageStrategy = new InterviewStateStorageStrategy(),
                EngineStateHandling = EngineStateHandling.Web,
                LfqListAccessor = new LfqListAccessor(),
                RequestExecutor = new RequestExecutor(),
                ExternalDataAccessor = new ExternalDataAccessor(),
                AzureStorageCdnUrl = null,
                EngineMode = EngineMode.DataMap,
                QuestionnaireMode = QuestionnaireMode.DataMap
            };
            return options;
        }

        /// <summary>
        /// Discards every message. ForContext returns the same instance, so nothing is ever
        /// allocated per context.
        /// </summary>
        private sealed class Logger : ILogger
        {
#pragma warning disable CA1822 // Mark members as static
            public void Error(string warning)
            {
            }
#pragma warning restore CA1822 // Mark members as static

            public ILogger ForContext(System.Type context)
            {
                return this;
            }
#pragma warning disable CA1822 // Mark members as static

            public void Information(string information)
            {
            }

            public void Warning(string warning)
            {
            }
#pragma warning restore CA1822 // Mark members as static
        }

        private sealed class Stopwatch : IStopwatch
        {
            /// <summary>
            /// Elapsed is always 0, so nothing time-based can trigger during the run.
            /// </summary>
            public double Elapsed => 0;

#pragma warning disable CA1822 // Mark members as static
            public void Restart()
            {
            }
#pragma warning restore CA1822 // Mark members as static
        }

        private sealed class StopwatchFactory : IStopwatchFactory
        {
#pragma warning disable CA1822 // Mark members as static
            public IStopwatch CreateStopWatch(InterviewAuditLogState context)
#pragma warning restore CA1822 // Mark members as static
            {
                // Gets an audit stopwatch built with null, because the run produces no audit log.
                return new AuditLogStopwatch(null);
            }
        }

        private sealed class PerformanceMeter : IPerformanceMeter
        {
#pragma warning disable CA1822 // Mark members as static
            public void Dispose()
            {
            }

            public Task HaltAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task InitializeAsync(string path, string brand, string model, string version, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task StartAsync(string id, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
#pragma warning restore CA1822 // Mark members as static
        }

        private sealed class InterviewingMetrics : IInterviewingMetrics
        {
            /// <summary>
            /// A new limits object is returned on each read. All limits are at their maximum, so no
            /// metric check logs, warns or stops the run.
            /// </summary>
            public IInterviewingMetricsLimits Limits => new InterviewingMetricsLimits();

#pragma warning disable CA1822 // Mark members as static
            public Task RecordBlockExecutionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task RecordDeserializationSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task RecordExpensiveBlockExecutionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task RecordExpressionInstructionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task RecordInterviewStateSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task RecordSerializationSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task RecordStateRetrievalTimeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task RecordSurveyMemorySizeAsync(IInterviewContext interviewContext, long size, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
#pragma warning restore CA1822 // Mark members as static
        }

        /// <summary>
        /// Every threshold is int.MaxValue, including the long properties, which also hold
        /// int.MaxValue rather than long.MaxValue.
        /// </summary>
        private sealed class InterviewingMetricsLimits : IInterviewingMetricsLimits
        {
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int BlockExecutionCountLog => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int BlockExecutionCountWarn => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int BlockExecutionCountKill => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int ExpensiveBlockExecutionCountLog => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int ExpensiveBlockExecutionCountWarn => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int ExpensiveBlockExecutionCountKill => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int DeserializationSizeLog => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int DeserializationSizeWarn => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int DeserializationSizeKill => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int StateRetrievalTimeLog => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int StateRetrievalTimeWarn => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int StateRetrievalTimeKill => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int ExpressionInstructionCountLog => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int ExpressionInstructionCountWarn => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int ExpressionInstructionCountKill => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int InterviewStateSizeLog => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int InterviewStateSizeWarn => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int InterviewStateSizeKill => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int SerializationSizeLog => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int SerializationSizeWarn => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public int SerializationSizeKill => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public long SurveyMemorySizeLog => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public long SurveyMemorySizeWarn => int.MaxValue;
            /// <summary>
            /// Use high numbers. The metrics are not relevant in DataMap mode.
            /// </summary>
            public long SurveyMemorySizeKill => int.MaxValue;
        }

        private sealed class OrientationProvider : IOrientationProvider
        {
#pragma warning disable CA1822 // Mark members as static
            public Task ApplyRequiredOrientationAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task SetRequiredOrientationAsync(InterviewOrientation orientation, bool immediate, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
#pragma warning restore CA1822 // Mark members as static
        }

        private sealed class InterviewStateStorageStrategy : IInterviewStateStorageStrategy
        {
#pragma warning disable CA1822 // Mark members as static
            public Task DeleteAsyncForType(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task<bool> ExistsAsync(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken)
            {
                // Reports that no stored state exists, so every run starts from a new interview.
                return Task.FromResult(false);
            }

            public Task<byte[]> RetrieveDataAsync(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken)
            {
                // Returns an empty array, never null, for callers that read regardless.
                return Task.FromResult(System.Array.Empty<byte>());
            }

            public Task SaveDataAsync(StateType stateType, IInterviewStateKey stateKey, byte[] interviewState, InterviewStateMetadata metadata, CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
#pragma warning restore CA1822 // Mark members as static
        }

        private sealed class LfqListAccessor : ILfqListAccessor
        {
#pragma warning disable CA1822 // Mark members as static
            public Task<LfqListResult> GetListAsync(
                IInterviewContext interviewContext,
                string variableName,
                IEnumerable<KeyValuePair<string, string>> sampleVariableValues,
                CancellationToken cancellationToken)
            {
                // The list is always empty, never null. The real levels come from the GetLfqList
                // renderer marking results as answer-dependent.
                LfqListResult result = new LfqListResult
                {
                    Levels = Enumerable.Empty<string>()
                };
                return Task.FromResult(result);
            }
#pragma warning restore CA1822 // Mark members as static
        }

        private sealed class ExternalDataAccessor : IExternalDataAccessor
        {
            // The data map does not depend on a respondent's data, so no external data is found.
            public Task<IExternalData> GetDataAsync(IInterviewContext interviewContext, string userQuery, CancellationToken cancellationToken)
            {
                return Task.FromResult<IExternalData>(null);
            }
        }

        private sealed class RequestExecutor : IRequestExecutor
        {
#pragma warning disable CA1822 // Mark members as static
            public Task<ResponseData> ExecuteRequestAsync(IRequestDescription requestDescription, CancellationToken cancellationToken)
            {
                // Every request reports an error with empty content, so no real response data
                // reaches the map.
                ResponseData response = new ResponseData()
                {
                    ErrorCode = 1, // Status 4xx or similar
                    Content = string.Empty                    
                };

                return Task.FromResult(response);
            }

            public Task<IRequestDescription> GetRequestAsync(IInterviewContext interviewContext, string requestName, System.Func<string, string> variableValueCallback, CancellationToken cancellationToken)
            {
                // The description has an empty Url and Payload, and no request is sent.
                IRequestDescription requestDescription = new RequestDescription();
                return Task.FromResult(requestDescription);
            }
#pragma warning restore CA1822 // Mark members as static
        }

        private sealed class RequestDescription : IRequestDescription
        {
#pragma warning disable CA1822 // Mark members as static
            public string Url => string.Empty;
            public string Payload => string.Empty;
#pragma warning restore CA1822 // Mark members as static
        }
    }
}
