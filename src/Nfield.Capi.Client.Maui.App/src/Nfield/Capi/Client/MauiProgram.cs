/*
 * Registers the Android implementations of the client's services in the shared dependency resolver
 * before MAUI builds the app. CreateMauiApp runs the bootstrapper, then AddBindings binds each
 * interface to one concrete instance through ReplaceInstanceBinder. Order matters because several
 * constructors resolve earlier bindings back out of the resolver, such as the geolocator, secured
 * storage and settings manager. The service-client bindings come last:
 * AddBindingsForServiceClients reads the API URI from the settings manager and builds one
 * HttpClientSession whose HttpClientForApi every API client shares. Being public,
 * AddBindingsForServiceClients can also be called on its own with any resolver that already holds
 * those dependencies.
 */
using System.Globalization;
using CommunityToolkit.Maui;
using GeolocatorPlugin;
using GeolocatorPlugin.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.AppUpdates;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Interviewing;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Maui;
using Nfield.Capi.Client.Maui.App.Platforms.Android;
using Nfield.Capi.Client.Maui.Controls;
using Nfield.Capi.Client.Maui.Converters;
using Nfield.Capi.Client.Maui.Core;
using Nfield.Capi.Client.Maui.Core.Location;
using Nfield.Capi.Client.Maui.Core.Logging;
using Nfield.Capi.Client.Maui.Core.Orientation;
using Nfield.Capi.Client.Maui.Managers;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.Utilities;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.Views;
using Nfield.Capi.Client.Utilities;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Plugin.Maui.Calendar.Controls;
using IContainer = Autofac.IContainer;

namespace Nfield.Capi.Client
{
    public static class MauiProgram
    {
        /// <summary>
        /// Holds the IDisposable returned by Bootstrap() in a static field, so that object stays
        /// referenced for the life of the process.
        /// </summary>
        private static IDisposable Bootstrapper;
        public static void Main(string[] args)
        {
        }
        /// <summary>
        /// Builds the app: the resolver first (the bootstrapper's assembly bindings, then the
        /// Android service instances), since App resolves its services when it is created.
        /// </summary>
        public static MauiApp CreateMauiApp()
        {
            Bootstrapper = new Nfield.Capi.Client.Maui.App.MauiCapiClientAppBootstrapper().Bootstrap();
            // Writes into DependencyResolverProvider.Current, the resolver the bootstrapper has
            // just populated, so these instance bindings sit alongside the assembly bindings.
            AddBindings(DependencyResolverProvider.Current);
            return MauiApp.CreateBuilder()
                .UseMauiApp<Nfield.Capi.Client.Maui.App.App>()
                .Build();
        }
        private static void AddBindings(IDependencyResolver resolver)
        {
            // A single EnvironmentInfo and a single EnvironmentFuncs are shared by every consumer
            // below. EnvironmentFuncs is bound as both IEnvironmentFuncs and IWebViewCacheCleaner,
            // and it is passed to PathProvider, LocationManager, Localizer, OrientationManager and
            // NavigationPagesDictionary.
            var environmentInfo = new EnvironmentInfo();
            var environmentFuncs = new EnvironmentFuncs();
            resolver.AddBindings(new ReplaceInstanceBinder<IActivityStarter>(new ActivityStarter()));
            resolver.AddBindings(new ReplaceInstanceBinder<ISecuredStorageWrapper>(new SecuredStorageWrapper()));
            resolver.AddBindings(new ReplaceInstanceBinder<IEnvironmentInfo>(environmentInfo));
            resolver.AddBindings(new ReplaceInstanceBinder<IDeviceInformation>(new Nfield.Capi.Client.Maui.Core.DeviceInformation(environmentInfo)));
            resolver.AddBindings(new ReplaceInstanceBinder<IEnvironmentFuncs>(environmentFuncs));
            resolver.AddBindings(new ReplaceInstanceBinder<Nfield.Capi.Client.Core.UI.IWebViewCacheCleaner>(environmentFuncs));
            // The same Logger.Instance is bound under three interfaces, so logging, log recycling
            // and level lookup all go through one object.
            resolver.AddBindings(new ReplaceInstanceBinder<Serilog.ILogger>(Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance));
            resolver.AddBindings(new ReplaceInstanceBinder<ILogRecycler>(Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance));
            resolver.AddBindings(new ReplaceInstanceBinder<ILoggingLevelProvider>(Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance));
            resolver.AddBindings(new ReplaceInstanceBinder<IAppCenterEventTraker>(new AppCenterEventTraker()));
            // IFeatureToggleService is resolved at this point, so it must already be bound by the
            // bootstrapper when this line runs.
            resolver.AddBindings(new ReplaceInstanceBinder<IPathProvider>(new PathProvider(resolver.Resolve<IFeatureToggleService>(), Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance, environmentInfo, environmentFuncs)));
            resolver.AddBindings(new ReplaceInstanceBinder<IGeolocator>(CrossGeolocator.Current));
            // Resolves the IGeolocator bound on the line above, so LocationManager receives
            // CrossGeolocator.Current. Moving this line above that binding would give it whatever
            // geolocator was bound before.
            resolver.AddBindings(new ReplaceInstanceBinder<ILocationManager>(new LocationManager(environmentFuncs, resolver.Resolve<IGeolocator>(), Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance)));
            resolver.AddBindings(new ReplaceInstanceBinder<IContextProvider>(new ContextProvider()));
            resolver.AddBindings(new ReplaceInstanceBinder<IJsonConverter>(new JsonConverter()));
            // The factory receives the resolver itself rather than resolved instances.
            resolver.AddBindings(new ReplaceInstanceBinder<IWebClientFactory>(new WebClientFactory(resolver)));
            // Parses the platform build string with the invariant culture; for example "412"
            // becomes 412. A build string that is not a plain integer throws here and halts
            // startup.
            var buildNumber = int.Parse(VersionTracking.CurrentBuild, CultureInfo.InvariantCulture);
            // Reads the build number stored under the BuildNumber key; it yields 0 when nothing is
            // stored yet. SettingsManager receives both numbers, for example 411 and 412 after an
            // update, or 0 and 412 on a first run.
            var previousBuildNumber = Preferences.Get(SettingKey.BuildNumber.ToString(), default(int));
            // Resolves the secured storage bound earlier in this method. IPreferencesWrapper is
            // not bound here, so it must come from the bootstrapper.
            resolver.AddBindings(new ReplaceInstanceBinder<ISettingsManager>(new SettingsManager(Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance, resolver.Resolve<ISecuredStorageWrapper>(), resolver.Resolve<IPreferencesWrapper>(), previousBuildNumber, buildNumber)));
            resolver.AddBindings(new ReplaceInstanceBinder<ILocalizer>(new Localizer(environmentInfo, environmentFuncs, Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance)));
            resolver.AddBindings(new ReplaceInstanceBinder<IUiUtilities>(new UiUtilities()));
            resolver.AddBindings(new ReplaceInstanceBinder<IPermissionsManager>(new PermissionsManager()));
            resolver.AddBindings(new ReplaceInstanceBinder<ICapiOrientationProvider>(new OrientationManager(Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance, environmentFuncs)));
            resolver.AddBindings(new ReplaceInstanceBinder<IProgressBar>(new ProgressBar()));
            resolver.AddBindings(new ReplaceInstanceBinder<INavigationPagesList>(new NavigationPagesDictionary(environmentFuncs)));
            resolver.AddBindings(new ReplaceInstanceBinder<IRetryUtility>(new RetryUtility(Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance)));
            resolver.AddBindings(new ReplaceInstanceBinder<IServiceRetryUtility>(new ServiceRetryUtility(Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance)));
            // The provider is bound as the sync plugin only when it is one; the container takes no
            // null instance, so otherwise the binding is left as it was.
            var syncPlugin = resolver.Resolve<ISyncPluginProvider>() as ISyncPlugin;
            if (syncPlugin != null)
            {
                resolver.AddBindings(new ReplaceInstanceBinder<ISyncPlugin>(syncPlugin));
            }
            // Called last because it resolves the settings manager, the service retry utility, the
            // JSON converter, the web client factory, the progress bar and the event tracker, all
            // of which are bound above.
            AddBindingsForServiceClients(resolver);
        }
        public static void AddBindingsForServiceClients(IDependencyResolver resolver)
        {
            // With a null resolver nothing is bound and the method returns silently.
            if (resolver == null)
            {
                return;
            }
            var settingsManager = resolver.Resolve<ISettingsManager>();
            var clientHandler = new ClientHandlerAndroid();
            // The API base URI is read once and passed to the session's constructor together with
            // the Android client handler. Every client below is built on this session's
            // HttpClientForApi.
            var httpClientSession = new HttpClientSession(settingsManager.GetApiUri(), clientHandler);
            // Besides the shared HTTP client, DownloadClient needs the service retry utility, the
            // settings manager and IFileAccess, which must already be bound.
            var downloadClient = new DownloadClient(httpClientSession.HttpClientForApi, Nfield.Capi.Client.Maui.Core.Logging.Logger.Instance, resolver.Resolve<IServiceRetryUtility>(), settingsManager, resolver.Resolve<IFileAccess>());
            // The handler and session are bound as well, so that code resolving them gets the same
            // instances the API clients use.
            resolver.AddBindings(new ReplaceInstanceBinder<IClientHandler>(clientHandler));
            resolver.AddBindings(new ReplaceInstanceBinder<IHttpClientSession>(httpClientSession));
            resolver.AddBindings(new ReplaceInstanceBinder<IDownloadClient>(downloadClient));
            resolver.AddBindings(new ReplaceInstanceBinder<IAssignmentsClient>(new AssignmentsClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ICapiClientLogClient>(new CapiClientLogClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ICapturedMediaClient>(new CapturedMediaClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IClientDbInfoClient>(new ClientDbInfoClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IClientMasterDatabaseClient>(new ClientMasterDatabaseClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IDefaultTemplateClient>(new DefaultTemplateClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IFeatureTogglesClient>(new FeatureTogglesClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IInterviewerInstructionsFileClient>(new InterviewerInstructionsFileClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IParaDataClient>(new ParaDataClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IQuickCodeClient>(new QuickCodeClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IRawClientDatabaseClient>(new RawClientDatabaseClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IResponseCodesClient>(new ResponseCodesClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ISamplingPointImagesClient>(new SamplingPointImagesClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ISamplingPointsClient>(new SamplingPointsClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ISignInClient>(new SignInClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ISigningKeyClient>(new SigningKeyClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ISurveyMediaClient>(new SurveyMediaClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ISurveyResponseCodesClient>(new SurveyResponseCodesClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ISurveysClient>(new SurveysClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ISurveySettingsClient>(new SurveySettingsClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ISyncStatusClient>(new SyncStatusClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<ITemplatesClient>(new TemplatesClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IThemesClient>(new ThemesClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IUnexpectedErrorsLogClient>(new UnexpectedErrorsLogClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IVaultedFilesClient>(new VaultedFilesClient(httpClientSession.HttpClientForApi)));
            resolver.AddBindings(new ReplaceInstanceBinder<IWorkPackageClient>(new WorkPackageClient(httpClientSession.HttpClientForApi)));
            // The China distribution gets a version getter built with no arguments. Every other
            // distribution gets one built from the AppRepository setting.
            if(Nfield.Capi.Client.Maui.App.App.Distribution == AppDistribution.China)
            {
                resolver.AddBindings(new ReplaceInstanceBinder<ILatestAppVersionInfoGetter>(new ChinaLatestAppVersionInfoGetter()));
            }
            else
            {
                resolver.AddBindings(new ReplaceInstanceBinder<ILatestAppVersionInfoGetter>(new GlobalLatestAppVersionInfoGetter(settingsManager.GetSetting(SettingKey.AppRepository))));
            }
            // Created only after ISignInClient is bound on the sign-in line above, so the session
            // resolves the SignInClient that shares this HttpClientForApi. It also receives
            // httpClientSession directly.
            var clientSession = new ClientSession(settingsManager, resolver.Resolve<IJsonConverter>(), resolver.Resolve<IWebClientFactory>(), resolver.Resolve<ISignInClient>(), resolver.Resolve<IProgressBar>(), httpClientSession, resolver.Resolve<IAppCenterEventTraker>());
            resolver.AddBindings(new ReplaceInstanceBinder<IClientSession>(clientSession));
        }
    }
}
