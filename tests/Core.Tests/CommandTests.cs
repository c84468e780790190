/*
 * Tests the command layer against a CoreHost: each test builds its own host, signs in and seeds a
 * survey where needed, resolves services from host.Resolver and checks what they return or store.
 * One path runs commands by name with JSON parameters through ICommandProcessor, either answering
 * directly or, with a callback id, queueing the result for ICommandCallbackResultsManager to hand
 * out. Others invoke a cmdlet by name through ICmdletInvoker and run the missing-paradata helper
 * over a stored interview result. Data seeded by StoreSurveyWithAddress is addressed by the ids
 * S1, SP1 and A1.
 */
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Repositories;
using Xunit;

namespace Core.Tests
{
    public class CommandTests
    {
        [Fact]
        public async Task TheProcessorRunsACommandByNameWithItsJsonParameters()
        {
            // Each test owns a fresh host that is disposed at the end, so data stored in one test
            // is not seen by another.
            using (var host = new CoreHost())
            {
                host.SignIn();
                // The command below reads survey S1, so it must be seeded first.
                host.StoreSurveyWithAddress();

                // A null callback id makes the processor return the command's result directly.
                var result = await host.Resolver.Resolve<ICommandProcessor>()
                    .ProcessCommandAsync("GetSurveyDetails", "{\"SurveyId\":\"S1\"}", null, CancellationToken.None);

                Assert.Equal(CommandStatusCode.Ok, result.Status.StatusCode);
                // Serializing the whole result and searching its text checks the survey name
                // arrives without tying the test to the result's shape.
                Assert.Contains("Survey one", JToken.FromObject(result).ToString());
            }
        }

        /// <summary>
        /// With a callback id the page gets Ok at once and polls the command's own result.
        /// </summary>
        [Fact]
        public async Task ACommandWithACallbackIdHandsItsResultToThePagesPoll()
        {
            using (var host = new CoreHost())
            {
                host.SignIn();
                host.StoreSurveyWithAddress();

                var result = await host.Resolver.Resolve<ICommandProcessor>()
                    .ProcessCommandAsync("GetSurveyDetails", "{\"SurveyId\":\"S1\"}", "callback-1", CancellationToken.None);
                // With a callback id the command's output is queued rather than returned, and one
                // dequeue fetches it.
                var callback = host.Resolver.Resolve<ICommandCallbackResultsManager>().DequeueCallback();

                Assert.Equal(CommandStatusCode.Ok, result.Status.StatusCode);
                Assert.Equal(CommandCallbackDequeueResult.CallbackDequeueStatus.Success, callback.DequeueStatus);
                // The callback is a sequence of string parts, joined here so both the callback id
                // and the survey name can be searched in one message.
                var message = string.Join(string.Empty, callback.Callback);
                Assert.Contains("callback-1", message);
                Assert.Contains("Survey one", message);
            }
        }

        /// <summary>
        /// A command that only stores or clears something reports Ok to a caller without a callback id.
        /// </summary>
        [Theory]
        [InlineData("ClearStoredInterviewData", "{}")]
        [InlineData("SetCopyAddressPreference", "{\"ShouldCopyAddress\":true}")]
        public async Task CommandsThatOnlyStoreOrClearReportOk(string commandName, string parameters)
        {
            using (var host = new CoreHost())
            {
                // These commands need a signed-in user but no stored survey.
                host.SignIn();

                var result = await host.Resolver.Resolve<ICommandProcessor>()
                    .ProcessCommandAsync(commandName, parameters, null, CancellationToken.None);

                Assert.Equal(CommandStatusCode.Ok, result.Status.StatusCode);
            }
        }

        [Fact]
        public async Task AnUnknownCommandGivesAnErrorResult()
        {
            // No sign-in: an unknown name must already yield an Error status instead of throwing.
            using (var host = new CoreHost())
            {
                var result = await host.Resolver.Resolve<ICommandProcessor>()
                    .ProcessCommandAsync("NoSuchCommand", "{}", null, CancellationToken.None);

                Assert.Equal(CommandStatusCode.Error, result.Status.StatusCode);
            }
        }

        /// <summary>
        /// CreateResultForAddress is one of the cmdlets the core only invokes by its name.
        /// </summary>
        [Fact]
        public void ACmdletInvokedByNameIsFoundAndRuns()
        {
            using (var host = new CoreHost())
            {
                host.SignIn();
                host.StoreSurveyWithAddress();
                var address = host.Resolver.Resolve<IAddressesRepository>().GetAddress("A1", "SP1", "S1");

                // The anonymous object passes the cmdlet's parameters by property name; the
                // returned string is the id of the interview result it created.
                var interviewId = host.Resolver.Resolve<ICmdletInvoker>()
                    .InvokeCmdletWithResult<string>("CreateResultForAddress", new { Address = address, IsIntermediate = true });

                var stored = host.Resolver.Resolve<IInterviewResultsRepository>().FindResultByInterviewId(interviewId);
                // The stored result must point back at address A1 passed in.
                Assert.Equal("A1", stored.AddressId);
            }
        }

        /// <summary>
        /// A quota level stored with an interview that the sampling point's quota no longer holds
        /// is left out of the Quota paradata; the interview still gets it.
        /// </summary>
        [Fact]
        public void AnInterviewWithAQuotaLevelNoLongerInTheQuotaStillGetsItsQuotaParaData()
        {
            using (var host = new CoreHost())
            {
                host.SignIn();
                host.StoreSurveyWithAddress();
                // "removed-level" is a quota level the sampling point's quota does not hold.
                host.Resolver.Resolve<IInterviewResultsRepository>().AddResult(new TordeRia.Nfield.Models.InterviewResult
                {
                    SurveyId = "S1", InterviewId = "I1", SamplingPointId = "SP1", QuotaLevels = "[\"removed-level\"]"
                });

                // The helper fills in paradata missing from stored interview results, including
                // the Quota entry for I1.
                host.Resolver.Resolve<Nfield.Capi.Client.Core.DataAccess.IAddMissingParaDataHelper>().AddMissingParaData();

                // Exactly one Quota entry must exist for the interview, and its Value is empty
                // because the unknown level was dropped.
                var quota = Assert.Single(host.Resolver.Resolve<ISurveyParaDataRepository>().GetParaData("S1", "I1"), p => p.ParaDataType == "Quota");
                Assert.Empty(quota.Value);
            }
        }
    }
}
