using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Nfield.DataMap.EngineDataMap;
using Nfield.DataMap.Extensions;
using QuickCodeWriter;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.DataMap;
using Xunit;
using SurveyLinkType = TordeRia.Nfield.SurveyLinkType;

namespace Engine.Tests
{
    /// <summary>The sample questionnaire run through the engine as its host drives it.</summary>
    public class SampleInterviewTests
    {
        /// <summary>
        /// A single HostServices object fills every host role in the options.
        /// </summary>
        private static readonly HostServices Host = new HostServices();
        /// <summary>
        /// One engine is initialized once and shared by every test in the class. Lazy's default
        /// mode is thread-safe, so parallel first use still initializes once. Saved state lives in
        /// the MemoryStateStorage given here, so restores must go through this same engine.
        /// </summary>
        private static readonly Lazy<TordeRia.Nfield.InterviewEngine.Engine> SharedEngine = new Lazy<TordeRia.Nfield.InterviewEngine.Engine>(() =>
        {
            var engine = new TordeRia.Nfield.InterviewEngine.Engine();
            engine.Initialize(new EngineOptions
            {
                SoundRecorder = Host, Stopwatch = Host, StopwatchFactory = Host, Logger = Host, QuotaOvershootCalculator = Host,
                PerformanceMeter = Host, InterviewingMetrics = Host, OrientationProvider = Host, LfqListAccessor = Host,
                RequestExecutor = Host, ExternalDataAccessor = Host, InterviewStateStorageStrategy = new MemoryStateStorage(),
                EngineStateHandling = EngineStateHandling.Capi, EngineMode = EngineMode.Screen
            });
            return engine;
        });

        private static async Task<IInterview> StartAsync()
        {
            var engine = SharedEngine.Value;
            // The sample questionnaire is written out anew for each start.
            var questionnaire = engine.QuestionnaireFactory.CreateQuestionnaire("sample", 1, QuickCodeFileWriter.Write(SampleQuestionnaire.Create()));
            var interview = engine.InterviewFactory.CreateInterview();
            interview.DomainId = "domain";
            interview.Survey = new TestSurvey(questionnaire);
            interview.InterviewType = SurveyLinkType.InternalTestId;
            // A fresh id for each interview keeps interviews that share the engine's storage
            // apart.
            interview.InterviewId = Guid.NewGuid().ToString("N");
            interview.InterviewerId = "1";
            await interview.InitializeAsync(CancellationToken.None);
            interview.SetActive();
            return interview;
        }

        private static Task<InterviewResult> NextAsync(IInterview interview, InterviewResult current, params (string id, string value)[] answers)
        {
            return interview.HandleOkAsync(Data(interview, current, answers), CancellationToken.None);
        }

        /// <summary>
        /// ScreenId and HistoryOrder come from the screen the answers belong to.
        /// </summary>
        private static InterviewData Data(IInterview interview, InterviewResult current, params (string id, string value)[] answers)
        {
            return new InterviewData
            {
                InterviewId = interview.InterviewId,
                ScreenId = current.Screen.ScreenId,
                HistoryOrder = current.Screen.HistoryOrder,
                Answers = answers.Select(a => new Answer { AnswerId = a.id, Value = a.value }).ToList()
            };
        }

        /// <summary>
        /// Returns null when the result has no screen. Single throws if a screen shows other than
        /// exactly one segment.
        /// </summary>
        private static string Page(InterviewResult result) => result.Screen?.ActiveSegments.Single().SegmentId;

        private static Segment Segment(InterviewResult result) => result.Screen.ActiveSegments.Single();

        /// <summary>The category ids the screen shows as chosen.</summary>
        private static string[] ChosenCategories(InterviewResult result) =>
            JToken.FromObject(result.Screen).SelectTokens("$..Categories[*]")
                .Where(c => c["Answer"] != null && c["Answer"].Type != JTokenType.Null)
                .Select(c => (string)c["CategoryId"]).ToArray();

        [Fact]
        public async Task InterviewRunsFromStartToEnd()
        {
            var interview = await StartAsync();
            var survey = (TestSurvey)interview.Survey;

            var result = await interview.HandleStartAsync(new InterviewData { InterviewId = interview.InterviewId }, CancellationToken.None);
            Assert.Equal("Q1", Page(result));
            Assert.Contains("Do you own a tablet?", JToken.FromObject(result.Screen).ToString());
            result = await NextAsync(interview, result, ("Q1", "Q1-1"));
            Assert.Equal("Q2", Page(result));
            // On the multiple-choice Q2, each chosen category is sent as its own answer.
            result = await NextAsync(interview, result, ("Q2-1", "Q2-1"), ("Q2-3", "Q2-3"));
            Assert.Equal("Q3", Page(result));
            // After Q1-1 the open question Q3 follows. ConditionSkipsTheOpenQuestion shows a path
            // that skips it.
            result = await NextAsync(interview, result, ("Q3", "Reading the news"));
            Assert.Equal("Q4", Page(result));
            result = await NextAsync(interview, result, ("Q4", "42"));

            Assert.True(result.Status.InterviewFinished);
            Assert.Equal(InterviewStatusCode.Completed, result.Status.StatusCode);
            var stored = Assert.Single(survey.StoredData);
            // The closed record holds each answer at its question's field (Q1 at 61, Q2 at 62-65,
            // Q4 at 106-107); the open answer goes to the open records.
            var closedRecord = Encoding.Unicode.GetString(stored.ClosedAnswerData.Single());
            Assert.Equal("1", closedRecord.Substring(60, 1));
            // "1010" marks Q2-1 and Q2-3 as chosen and Q2-2 and Q2-4 as not, in category order.
            Assert.Equal("1010", closedRecord.Substring(61, 4));
            Assert.Equal("42", closedRecord.Substring(105, 2));
            Assert.Contains("Reading the news", Encoding.Unicode.GetString(stored.OpenEndedAnswerData.SelectMany(r => r).ToArray()));
        }

        [Fact]
        public async Task ConditionSkipsTheOpenQuestion()
        {
            var interview = await StartAsync();
            var result = await interview.HandleStartAsync(new InterviewData { InterviewId = interview.InterviewId }, CancellationToken.None);
            result = await NextAsync(interview, result, ("Q1", "Q1-2"));
            result = await NextAsync(interview, result, ("Q2", "Q2-4"));

            Assert.Equal("Q4", Page(result));
        }

        [Fact]
        public async Task EmptyRequiredAnswerKeepsThePage()
        {
            var interview = await StartAsync();
            var result = await interview.HandleStartAsync(new InterviewData { InterviewId = interview.InterviewId }, CancellationToken.None);
            // No answers are sent at all.
            result = await NextAsync(interview, result);

            Assert.Equal("Q1", Page(result));
            Assert.Equal(ValidationErrorCode.AnswerRequired, Segment(result).ValidationError);
            Assert.False(string.IsNullOrEmpty(Segment(result).ValidationErrorText));
        }

        [Fact]
        public async Task NumberOutOfRangeKeepsThePage()
        {
            var interview = await StartAsync();
            var result = await interview.HandleStartAsync(new InterviewData { InterviewId = interview.InterviewId }, CancellationToken.None);
            result = await NextAsync(interview, result, ("Q1", "Q1-2"));
            result = await NextAsync(interview, result, ("Q2", "Q2-4"));
            // 12 fails the minimum check, while 42 passes it in InterviewRunsFromStartToEnd.
            result = await NextAsync(interview, result, ("Q4", "12"));

            Assert.Equal("Q4", Page(result));
            Assert.Equal(ValidationErrorCode.LessThenMinimum, Segment(result).ValidationError);
            Assert.False(result.Status.InterviewFinished);
        }

        [Fact]
        public async Task ExclusiveAnswerCannotBeGivenWithOthers()
        {
            var interview = await StartAsync();
            var result = await interview.HandleStartAsync(new InterviewData { InterviewId = interview.InterviewId }, CancellationToken.None);
            result = await NextAsync(interview, result, ("Q1", "Q1-2"));
            // Q2-4 alone passes in the tests above; only given together with Q2-1 does it fail as
            // exclusive.
            result = await NextAsync(interview, result, ("Q2-1", "Q2-1"), ("Q2", "Q2-4"));

            Assert.Equal("Q2", Page(result));
            Assert.Equal(ValidationErrorCode.ExclusiveCategory, Segment(result).ValidationError);
        }

        [Fact]
        public async Task BackReturnsToThePreviousQuestionWithItsAnswer()
        {
            var interview = await StartAsync();
            var result = await interview.HandleStartAsync(new InterviewData { InterviewId = interview.InterviewId }, CancellationToken.None);
            result = await NextAsync(interview, result, ("Q1", "Q1-1"));
            // Back sends the current screen with no answers.
            result = await interview.HandleBackAsync(Data(interview, result), CancellationToken.None);

            Assert.Equal("Q1", Page(result));
            Assert.Equal(new[] { "Q1-1" }, ChosenCategories(result));
        }

        [Fact]
        public async Task SavedInterviewIsRestoredOnTheSamePage()
        {
            var interview = await StartAsync();
            var result = await interview.HandleStartAsync(new InterviewData { InterviewId = interview.InterviewId }, CancellationToken.None);
            result = await NextAsync(interview, result, ("Q1", "Q1-1"));
            result = await NextAsync(interview, result, ("Q2-2", "Q2-2"));
            Assert.Equal("Q3", Page(result));
            // SaveAsync is paired with FromState below. The pause test pairs the resumable backup
            // with FromResumeData.
            await interview.SaveAsync(CancellationToken.None);

            var restored = SharedEngine.Value.InterviewFactory.CreateInterview();
            // The new interview object gets the same domain, survey and id as the saved one.
            restored.DomainId = interview.DomainId;
            restored.Survey = interview.Survey;
            restored.InterviewId = interview.InterviewId;
            await restored.RestoreAsync(InterviewRestoreStrategy.FromState, InterviewRestorePurpose.ContinueInterview, 0, CancellationToken.None);
            result = await restored.RenderCurrentScreenAsync(CancellationToken.None);

            Assert.Equal("Q3", Page(result));
            result = await restored.HandleBackAsync(Data(restored, result), CancellationToken.None);
            // The Q2 answer survives the save and restore.
            Assert.Equal(new[] { "Q2-2" }, ChosenCategories(result));
        }

        [Fact]
        public async Task PausedInterviewResumesOnTheSamePage()
        {
            var interview = await StartAsync();
            var result = await interview.HandleStartAsync(new InterviewData { InterviewId = interview.InterviewId }, CancellationToken.None);
            result = await NextAsync(interview, result, ("Q1", "Q1-1"));
            result = await NextAsync(interview, result, ("Q2-3", "Q2-3"));
            await interview.SaveResumableBackupAndExitAsync(Data(interview, result), CancellationToken.None);

            var resumed = SharedEngine.Value.InterviewFactory.CreateInterview();
            resumed.DomainId = interview.DomainId;
            resumed.Survey = interview.Survey;
            resumed.InterviewId = interview.InterviewId;
            await resumed.RestoreAsync(InterviewRestoreStrategy.FromResumeData, InterviewRestorePurpose.ContinueInterview, 0, CancellationToken.None);
            result = await resumed.RenderCurrentScreenAsync(CancellationToken.None);

            Assert.Equal("Q3", Page(result));
            result = await resumed.HandleBackAsync(Data(resumed, result), CancellationToken.None);
            Assert.Equal(new[] { "Q2-3" }, ChosenCategories(result));
        }

        [Fact]
        public async Task DataMapListsTheSampleVariables()
        {
            var variables = new List<EngineVariable>();
            var dataMap = await DataMapGenerator.CreateDataMapAsync(QuickCodeFileWriter.Write(SampleQuestionnaire.Create()), null, CancellationToken.None);
            await foreach (var variable in dataMap)
            {
                variables.Add(variable);
            }

            var map = variables.CreateMap().ToList();
            // The map keeps the questionnaire's question order.
            Assert.Equal(new[] { "Q1", "Q2", "Q3", "Q4" }, map.Select(q => q.QuestionId).ToArray());
            Assert.Equal("Do you own a tablet?", map[0].Text);
            Assert.Equal(new[] { "Yes", "No" }, map[0].AvailableAnswers.Select(a => a.Value).ToArray());
            Assert.True(map[1].AllowsMultipleAnswers);
            // Single Q1 and multiple Q2 share the SingleOrMulti type. AllowsMultipleAnswers tells
            // them apart.
            Assert.Equal(new[] { "SingleOrMulti", "SingleOrMulti", "Text", "Number" }, map.Select(q => q.Type).ToArray());
        }
    }
}
