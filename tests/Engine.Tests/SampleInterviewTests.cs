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

        [Fact]
        public async Task Explore()
        {
            var interview = await StartAsync();
            var result = await interview.HandleStartAsync(new InterviewData { InterviewId = interview.InterviewId }, CancellationToken.None);
            _output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented));
        }
    }
}
