using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Threading;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.Nfield.Models;
using Xunit;

namespace Core.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// A sync writes a survey's new package over the one it stored before.
        /// </summary>
        [Fact]
        public void AFileWrittenOverALongerOneHoldsOnlyTheNewData()
        {
            using (var host = new CoreHost())
            {
                var path = Path.Combine(host.Root, "survey.qck");
                var fileAccess = host.Resolver.Resolve<IFileAccess>();

                fileAccess.WriteFile(path, new byte[] { 1, 2, 3, 4 });
                fileAccess.WriteFile(path, new byte[] { 5 });

                Assert.Equal(new byte[] { 5 }, File.ReadAllBytes(path));
            }
        }

        /// <summary>
        /// Without a sync mode setting the items run one at a time.
        /// </summary>
        [Fact]
        public async Task AFailingItemEndsAParallelRunWithAnError()
        {
            using (var host = new CoreHost())
            {
                var items = new List<string> { "a", "b", "c" };
                var run = host.Resolver.Resolve<IParallelHandler>().ExecuteAsync(items,
                    item => item == "a" ? Task.FromException(new InvalidOperationException()) : Task.CompletedTask, CancellationToken.None);

                Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(10))));
                await Assert.ThrowsAsync<CapiSyncFailedException>(() => run);
            }
        }

        /// <summary>
        /// A function that hands back a task it has not started still has it run.
        /// </summary>
        [Fact]
        public async Task AnUnstartedTaskInAParallelRunIsStartedAndTheRunEnds()
        {
            using (var host = new CoreHost())
            {
                var ran = false;
                var run = host.Resolver.Resolve<IParallelHandler>().ExecuteAsync(
                    new List<Func<Task>> { () => new Task(() => ran = true) }, CancellationToken.None);

                Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(10))));
                await run;
                Assert.True(ran);
            }
        }

        /// <summary>
        /// A successful interview without a sampling point in a sampling point survey has no quota
        /// to count, so the survey keeps its work package.
        /// </summary>
        [Fact]
        public void ASuccessfulInterviewWithoutASamplingPointKeepsTheSurveysWorkPackage()
        {
            using (var host = new CoreHost())
            {
                host.SignIn();
                host.StoreSurveyWithAddress();
                var surveys = host.Resolver.Resolve<ISurveysRepository>();
                var survey = surveys.FindSurvey("S1");
                survey.WorkPackage = "{\"id\":\"RootLevelId\"}";
                var result = new InterviewResult { SurveyId = "S1", InterviewId = "I1", Reason = 18, QuotaLevels = "[\"RootLevelId\"]" };

                host.Resolver.Resolve<ISurveyCountUpdate>().UpdateSurveyCounts(result, survey, isIncrement: true);

                Assert.Equal("{\"id\":\"RootLevelId\"}", surveys.FindSurvey("S1").WorkPackage);
            }
        }
    }
}
