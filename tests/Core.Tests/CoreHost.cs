using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NSubstitute;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using TordeRia.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    /// <summary>
    /// The core as the app joins it: the bootstrapper scans the same assemblies as the MAUI app's
    /// (less the MAUI ones), then the host hands in what the device provides, with every file in a
    /// temporary folder.
    /// </summary>
    public sealed class CoreHost : IDisposable
    {
        /// <summary>
        /// SignIn sets both values on the current user and opens the domain database with them.
        /// </summary>
        public const string DomainId = "d0e1a2b3-0000-4000-8000-000000000001";
        public const string EncryptionKey = "00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff";

        private readonly IDisposable _bootstrapper;

        public CoreHost()
        {
            // Each host gets its own temporary folder, so tests share no database files; Dispose
            // deletes it.
            Root = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);

            // Bootstrapping must precede reading Current. The returned handle is disposed with the
            // host.
            _bootstrapper = new TestBootstrapper().Bootstrap();
            Resolver = DependencyResolverProvider.Current;

            var environmentInfo = Substitute.For<IEnvironmentInfo>();
            environmentInfo.ExternalStoragePath.Returns(Root);
            environmentInfo.PublicImagesFolder.Returns(Path.Combine(Root, "images"));
            // This is 10 GiB = 10 × 1024³ = 10,737,418,240 bytes. The L keeps the product long; as
            // int it would pass int.MaxValue (2,147,483,647).
            environmentInfo.AvailableStorageSpace.Returns(10L * 1024 * 1024 * 1024);
            // A database name "x" maps to Root/databases/x.db, inside the per-test folder.
            environmentInfo.GetDatabasePath(Arg.Any<string>()).Returns(c => Path.Combine(Root, "databases", c.Arg<string>() + ".db"));
            var environmentFuncs = Substitute.For<IEnvironmentFuncs>();
            Settings = Substitute.For<ISettingsManager>();
            // Both lists are set explicitly to empty, so no survey or sampling point is blocked.
            Settings.GetBlockedSurveys().Returns(new List<KeyValuePair<string, string>>());
            Settings.GetBlockedSamplingPoints().Returns(new List<KeyValuePair<string, string>>());
            // Logger.None drops every event.
            var logger = Serilog.Core.Logger.None;

            // These replacements come after the bootstrap scan, so they win over the scanned
            // bindings.
            Resolver.AddBindings(new ReplaceInstanceBinder<Serilog.ILogger>(logger));
            Resolver.AddBindings(new ReplaceInstanceBinder<IEnvironmentInfo>(environmentInfo));
            Resolver.AddBindings(new ReplaceInstanceBinder<IEnvironmentFuncs>(environmentFuncs));
            Resolver.AddBindings(new ReplaceInstanceBinder<IDeviceInformation>(Substitute.For<IDeviceInformation>()));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISettingsManager>(Settings));
            Resolver.AddBindings(new ReplaceInstanceBinder<ILocationManager>(Substitute.For<ILocationManager>()));
            // The PathProvider is built with the same environment substitutes, so its paths fall
            // under Root.
            Resolver.AddBindings(new ReplaceInstanceBinder<IPathProvider>(
                new PathProvider(Resolver.Resolve<IFeatureToggleService>(), logger, environmentInfo, environmentFuncs)));
        }

        public string Root { get; }

        public IDependencyResolver Resolver { get; }

        public ISettingsManager Settings { get; }

        /// <summary>
        /// Signs a user of the test domain in on the device and opens its encrypted database, as
        /// the key manager does after a sign-in.
        /// </summary>
        public ICurrentUser SignIn()
        {
            var currentUser = Resolver.Resolve<ICurrentUser>();
            currentUser.DomainId = DomainId;
            currentUser.DomainName = "domain";
            currentUser.UserName = "interviewer";
            currentUser.InterviewerId = "interviewer-1";
            currentUser.EncryptionKey = EncryptionKey;
            currentUser.SetSigningKey(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });
            // The id and key are the same ones just set on the current user.
            Resolver.Resolve<Nfield.Capi.Client.Core.DataAccess.IDatabaseRegistry>().InitializeDomainDatabase(DomainId, EncryptionKey);
            return currentUser;
        }

        /// <summary>
        /// One advanced survey (sampling points, quota) with sampling point SP1 holding address A1,
        /// stored through the core's repositories as a sync stores them.
        /// </summary>
        public void StoreSurveyWithAddress()
        {
            var survey = new Survey
            {
                SurveyId = "S1",
                SurveyName = "Survey one",
                Settings = new List<SurveySettingModel> { new SurveySettingModel { Setting = "SurveyType", Value = "Advanced" } }
            };
            Resolver.Resolve<ISurveysRepository>().StoreSurvey(survey);
            // The settings go both on the survey and to the settings repository, which a sync also
            // fills.
            Resolver.Resolve<ISurveySettingsRepository>().StoreData("S1", survey.Settings);
            Resolver.Resolve<ISamplingPointsRepository>().StoreSamplingPoint(new SamplingPoint
            {
                SurveyId = "S1",
                SamplingPointId = "SP1",
                Name = "Sampling point one",
                Description = string.Empty,
                FieldworkOfficeId = "FO1",
                FieldworkOfficeName = "Office one",
                InterviewerId = "interviewer-1",
                ImageName = string.Empty,
                ImageMD5 = string.Empty,
                Quota = new QuotaLevel()
            });
            Resolver.Resolve<IAddressesRepository>().StoreAddress(new Address
            {
                SurveyId = "S1",
                SamplingPointId = "SP1",
                AddressId = "A1",
                Details = "Main street 1",
                AddedDate = DateTime.UtcNow,
                SampleData = new List<AddressSampleData>()
            });
        }

        public void Dispose()
        {
            // Disposing the bootstrapper ends the resolver, so the next host can initialize again.
            _bootstrapper.Dispose();
            // Pooled SQLite connections keep the database files open; without clearing them the
            // folder delete would fail.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            try
            {
                // An IOException is swallowed, which leaves the folder in the temp path rather
                // than failing the test.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        private sealed class TestBootstrapper : CapiClientBootstrapper
        {
            /// <summary>
            /// Assemblies are loaded by name and throw if one is missing.
            /// </summary>
            protected override IEnumerable<IBindingProvider> CreateBindingsToLoad()
            {
                yield return new AssemblyBinder(Assembly.Load("TordeRia.Utilities.Core.Monodroid"));
                yield return new AssemblyBinder(Assembly.Load("TordeRia.Utilities.Extensions.Monodroid"));
                yield return new AssemblyBinder(Assembly.Load("TordeRia.Nfield.Core.Shared"));
                yield return new AssemblyBinder(Assembly.Load("TordeRia.Nfield.TemplateHelpers.Android"));
                yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core"));
                yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.DataAccess"));
                yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.MasterDatabase"));
                yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.DomainDatabase"));
            }
        }
    }
}
