using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuickCodeWriter;
using SurveyLinkType = TordeRia.Nfield.SurveyLinkType;
using TordeRia.Nfield.InterviewEngine;
using Xunit;
using Xunit.Abstractions;

namespace Engine.Tests
{
    public class SampleInterviewTests
    {
        private readonly ITestOutputHelper _output;
        public SampleInterviewTests(ITestOutputHelper output) { _output = output; }

        private static readonly HostServices Host = new HostServices();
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
            var questionnaire = engine.QuestionnaireFactory.CreateQuestionnaire("sample", 1, QuickCodeFileWriter.Write(SampleQuestionnaire.Create()));
            var interview = engine.InterviewFactory.CreateInterview();
            interview.DomainId = "domain";
            interview.Survey = new TestSurvey(questionnaire);
            interview.InterviewType = SurveyLinkType.InternalTestId;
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

        private static string Page(InterviewResult result) => result.Screen?.ActiveSegments.Single().SegmentId;

        private static Segment Segment(InterviewResult result) => result.Screen.ActiveSegments.Single();

        [Fact]
        public async Task Explore()
        {
            var interview = await StartAsync();
            var r = await interview.HandleStartAsync(new InterviewData { InterviewId = interview.InterviewId }, CancellationToken.None);
            _output.WriteLine(Page(r));
            r = await NextAsync(interview, r, ("Q1", "Q1-1"));
            _output.WriteLine(Page(r) + " " + Segment(r).ValidationErrorText);
            r = await NextAsync(interview, r, ("Q2-1", "Q2-1"), ("Q2-2", "Q2-2"));
            _output.WriteLine(Page(r) + " " + Segment(r).ValidationErrorText);
            r = await NextAsync(interview, r, ("Q3", "games"));
            _output.WriteLine(Page(r) + " " + Segment(r).ValidationErrorText);
            r = await NextAsync(interview, r, ("Q4", "30"));
            _output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(r.Status));
        }
    }
}
