using System;
using System.Linq;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The functions the screens call, each on a domain database the test fills.
    /// </summary>
    public class BusinessTests
    {
        /// <summary>
        /// SignIn comes first because it opens the domain database the survey is stored in. The
        /// functions then read the survey and sampling point from the current user.
        /// </summary>
        private static CoreHost SignedInHostOnSamplingPoint()
        {
            var host = new CoreHost();
            var currentUser = host.SignIn();
            host.StoreSurveyWithAddress();
            currentUser.SurveyId = "S1";
            currentUser.SamplingPointId = "SP1";
            return host;
        }

        /// <summary>
        /// The interviewer id is the one SignIn sets on the current user.
        /// </summary>
        private static AddressIdentifier AddressA1(CoreHost host)
        {
            // An address gets its interview result when it is created on the device or synced.
            var address = host.Resolver.Resolve<IAddressesRepository>().GetAddress("A1", "SP1", "S1");
            host.Resolver.Resolve<ICmdletInvoker>().InvokeCmdletWithResult<string>("CreateResultForAddress", new { Address = address, IsIntermediate = true });
            return new AddressIdentifier { SurveyId = "S1", SamplingPointId = "SP1", AddressId = "A1", InterviewerId = "interviewer-1" };
        }

        [Fact]
        public void TheSurveysListShowsTheStoredSurvey()
        {
            using (var host = SignedInHostOnSamplingPoint())
            {
                var surveys = host.Resolver.Resolve<IGetSurveysFunction>().Execute().ToList();

                // Assert.Single fails on zero items as well as on more than one.
                Assert.Equal("Survey one", Assert.Single(surveys).SurveyName);
            }
        }

        [Fact]
        public void TheSamplingPointsOfTheCurrentSurveyAreListed()
        {
            using (var host = SignedInHostOnSamplingPoint())
            {
                var samplingPoints = host.Resolver.Resolve<IGetSamplingPointsFunction>().Execute().ToList();

                Assert.Equal("SP1", Assert.Single(samplingPoints).SamplingPointId);
            }
        }

        [Fact]
        public void TheAddressesOfTheCurrentSamplingPointAreListed()
        {
            using (var host = SignedInHostOnSamplingPoint())
            {
                var addresses = host.Resolver.Resolve<IGetAddressesFunction>().Execute().ToList();

                Assert.Equal("A1", Assert.Single(addresses).AddressId);
            }
        }

        [Fact]
        public void AResponseCodeSetOnAnAddressIsReadBackAsItsLastContact()
        {
            using (var host = SignedInHostOnSamplingPoint())
            {
                // IsDefinite is set so the stored contact can be checked as final. The codes must
                // be stored for S1 before the function lists them.
                var refusal = new SurveyResponseCodeModel { ResponseCode = 201, Description = "Refusal", IsDefinite = true, IsSelectable = true };
                host.Resolver.Resolve<ISurveyResponseCodesRepository>().SetResponseCodesForSurvey("S1", new[] { refusal });
                // The address needs its interview result before a response code can be set on it.
                var identifier = AddressA1(host);

                var code = host.Resolver.Resolve<IGetResponseCodesFunction>().Execute().Single(c => c.ResponseCode == 201);
                Assert.True(host.Resolver.Resolve<ISetResponseCodeFunction>().Execute(identifier, code));

                var contact = host.Resolver.Resolve<IContactsRepository>().GetLastContactForAddress("A1", "SP1", "S1");
                Assert.Equal(201, contact.ResponseCode);
                // IsFinal follows the IsDefinite of the chosen code.
                Assert.True(contact.IsFinal);
            }
        }

        [Fact]
        public void AnAppointmentCreatedForAnAddressIsListed()
        {
            using (var host = SignedInHostOnSamplingPoint())
            {
                // The result must exist before an appointment is created, as in the response code
                // test.
                AddressA1(host);
                // The start is a day ahead and the end an hour after it, so the range is ordered
                // and lies in the future whenever the test runs.
                var start = DateTime.Now.AddDays(1);

                Assert.True(host.Resolver.Resolve<ICreateAppointmentFunction>().Execute(new AppointmentItem
                {
                    SurveyId = "S1", SamplingPointId = "SP1", AddressId = "A1", AppointmentDate = start, AppointmentEndDate = start.AddHours(1)
                }));

                var appointment = Assert.Single(host.Resolver.Resolve<IGetAppointmentsFunction>().Execute());
                Assert.Equal("A1", appointment.AddressId);
            }
        }
    }
}
