/*
 * Starts the app and wires it to the dependency resolver. The parameterless constructor first runs
 * the resolver constructor, which resolves settings and environment info and loads the styles for
 * the device idiom. It then runs Init, which sets the string-resource culture, fills in the China
 * default API URL, sets up Application Insights from secure storage, builds the main navigation
 * page and registers that page instance with the resolver. After that it adds Android entry and
 * editor mappings. The bootstrapper class lists the assemblies whose bindings are loaded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Maui.Views;
using Nfield.Capi.Client.Maui.Resources;
using Microsoft.ApplicationInsights;
using Serilog;
using CommunityToolkit.Maui;
using System.Globalization;
using Nfield.Capi.Client.Maui.Core.Logging.AppInsights;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using Microsoft.ApplicationInsights.Extensibility;

namespace Nfield.Capi.Client.Maui.App;

public partial class App : Microsoft.Maui.Controls.Application
{
    private readonly ISettingsManager _settingsManager;
    private readonly IEnvironmentInfo _environmentInfo;
    private readonly IDependencyResolver _dependencyResolver;
    /// <summary>
    /// Worked out once, when the class is first used, from the package name: a name ending in
    /// "china" (any case) gives China, and anything else gives Global.
    /// </summary>
    private static AppDistribution _distribution = GetDistribution();

    private static AppDistribution GetDistribution()
    {
        try
        {
            return AppInfo.PackageName.EndsWith("china", StringComparison.OrdinalIgnoreCase)
                ? AppDistribution.China
                : AppDistribution.Global;
        }
        catch
        {
            // If the package name cannot be read, the exception is swallowed and the app runs as
            // the Global build.
            return AppDistribution.Global;
        }
    }
        
    public static AppDistribution Distribution { get { return _distribution; } }

    /// <summary>
    /// The chained constructor runs first, so the settings manager and environment info that Init
    /// needs are already resolved when Init runs.
    /// </summary>
    public App()
        : this(DependencyResolverProvider.Current)
    {
        Init();
        RemoveEditorUnderline();
    }

    /// <summary>
    /// This constructor does not call Init or RemoveEditorUnderline; only the parameterless
    /// constructor does.
    /// </summary>
    public App(IDependencyResolver dependencyResolver)
    {
        Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
        _dependencyResolver = dependencyResolver;
        _settingsManager = _dependencyResolver.Resolve<ISettingsManager>();
        _environmentInfo = _dependencyResolver.Resolve<IEnvironmentInfo>();

        InitializeComponent();
        LoadStyles();
    }

    /// <summary>
    /// Phones get the phone styles and every other idiom gets the tablet styles; the general styles
    /// are added after either one.
    /// </summary>
    private void LoadStyles()
    {
        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            stylesResources.MergedDictionaries.Add(new StylesPhoneResources());
        }
        else
        {
            stylesResources.MergedDictionaries.Add(new StylesTabletResources());
        }
        stylesResources.MergedDictionaries.Add(new StylesGeneralResources());
    }

    public void Init()
    {
        // Set before any page is built, so string lookups made after this point use the device
        // culture.
        Nfield.Capi.Client.Maui.App.Resources.StringResources.Culture = GetCultureInfo();

        // Apply default server URL if not set (using China distribution)
        if (Distribution == AppDistribution.China && _settingsManager.GetSetting(SettingKey.ApiUrl).IsNullOrEmpty()) 
        {
            // Only an empty or missing ApiUrl is filled in, so a URL the user has set is kept.
            _settingsManager.SetSetting(SettingKey.ApiUrl, "https://server-cn.example/");
        }

        InitAppInsightsService();

        var logger = _dependencyResolver.Resolve<Serilog.ILogger>();
        var settingsManager = _dependencyResolver.Resolve<ISettingsManager>();
        var navPagesList = _dependencyResolver.Resolve<INavigationPagesList>();
        MainPage = new MainNavigationPage(logger, settingsManager, navPagesList);

        // Registers the page built above under both its class and its interface, so later
        // resolutions of either get this instance.
        _dependencyResolver.AddBindings(new ReplaceInstanceBinder<MainNavigationPage>(MainPage as MainNavigationPage));
        _dependencyResolver.AddBindings(new ReplaceInstanceBinder<IMainNavigationPage>(MainPage as IMainNavigationPage));
    }

    /// <summary>
    /// Telemetry is configured only when a connection string is stored under this secure-storage
    /// key; otherwise TelemetryClientProvider is left untouched and no trace is sent.
    /// </summary>
    private void InitAppInsightsService()
    {
        var connectionString = SecureStorage.GetAsync("CapiClientAppInsightsConnectionString").Result;

        // Do not initialize telemetry if the value doesn't exist
        if (connectionString.IsNullOrEmpty())
            return;

        TelemetryClientProvider.TelemetryConfiguration = new TelemetryConfiguration()
        {
            ConnectionString = connectionString
        };
        TelemetryClientProvider.Client.TrackTrace("App Insights initialized with the stored connection string");
    }

    /// <summary>
    /// Resize makes Android shrink the window content when the soft keyboard opens; SetPan instead
    /// shifts the content so the focused field stays visible.
    /// </summary>
    public void SetResize()
    {
        On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
    }

    public void SetPan()
    {
        On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
    }

    private void RemoveEditorUnderline()
    {
        // AppendToMapping applies to every Entry and Editor handler in the app. It casts the
        // platform view to an Android EditText and sets its background tint, which colours the
        // native underline, to a fixed colour.
        Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("Entry", (handler, view) =>
        {
            ((Android.Widget.EditText)handler.PlatformView).BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.ParseColor("#F1F1F1"));
        });

        Microsoft.Maui.Handlers.EditorHandler.Mapper.AppendToMapping("Editor", (handler, view) =>
        {
            ((Android.Widget.EditText)handler.PlatformView).BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.ParseColor("#F1F1F1"));
        });
    }
        
    protected override void OnStart()
    {
        // The interview pages are served by the app's own web server from the start on.
        Nfield.Capi.Client.Maui.Server.EmbedIO.WebServerManager.StartWebServer();
    }

    protected override void OnSleep()
    {

    }

    protected override void OnResume()
    {
    }

    /// <summary>
    /// Builds a language-country tag from the environment and maps the tags that need it to a
    /// supported culture. For example "ms-MY" becomes "ms", "in-ID" becomes "id-ID" and "gsw-CH"
    /// becomes "de-CH". Any other tag, such as "fr-FR", is used as it is.
    /// </summary>
    private CultureInfo GetCultureInfo()
    {
        var localCulture = _environmentInfo.CurrentLanguage + "-" + _environmentInfo.CurrentCountry;
            
        switch (localCulture)
        {
            case "ms-BN":
            case "ms-MY":
            case "ms-SG":
                localCulture = "ms";
                break;

            case "in-ID":
                localCulture = "id-ID";
                break;

            case "gsw-CH":
                localCulture = "de-CH";
                break;
        }

        try
        {
            var result = new CultureInfo(localCulture);
            return result;
        }
        catch
        {
            // Falls back to en-GB whenever the CultureInfo constructor rejects the tag.
            var result = new CultureInfo("en-GB");
            return result;
        }
    }
}

internal class MauiCapiClientAppBootstrapper : CapiClientBootstrapper
{
    /// <summary>
    /// The iterator is lazy, so each assembly is loaded by name only when the consumer reaches it,
    /// in this order. Assembly.Load throws if a named assembly cannot be found.
    /// </summary>
    protected override IEnumerable<IBindingProvider> CreateBindingsToLoad()
    {
        yield return
            new AssemblyBinder(Assembly.Load("TordeRia.Utilities.Core.Monodroid"));

        yield return
            new AssemblyBinder(Assembly.Load("TordeRia.Utilities.Extensions.Monodroid"));

        yield return
            new AssemblyBinder(Assembly.Load("TordeRia.Nfield.Core.Shared"));

        yield return
            new AssemblyBinder(Assembly.Load("TordeRia.Nfield.TemplateHelpers.Android"));

        yield return
            new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core"));

        yield return
            new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.DataAccess"));

        yield return
            new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.MasterDatabase"));

        yield return
            new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.DomainDatabase"));

        yield return
            new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Maui.Core"));

        yield return
            new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Maui.App"));
    }
}
