// Stands in for the Android side of MAUI Essentials that plain net10.0 MAUI leaves unimplemented:
// Preferences and SecureStorage kept in files in the app's data folder, VersionTracking (MAUI's
// own, over those preferences), AppInfo, FileSystem, Connectivity, DeviceInfo, DeviceDisplay and MainThread. They
// are installed through MAUI's own internal setters, so the app keeps calling the static classes
// as written. Permissions have no setter: their checks and requests are answered inside MAUI as
// on a device where the user has granted the app what it asks for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace AndroidHost
{
    public static class DeviceServices
    {
        /// <summary>
        /// Installs the dispatcher and the Essentials implementations; the app's files go under
        /// dataFolder (files/, cache/, shared_prefs/), as under an Android app's data folder.
        /// </summary>
        public static void Install(string dataFolder, Assembly appAssembly, MainLooper looper)
        {
            Directory.CreateDirectory(dataFolder);
            DispatcherProvider.SetCurrent(new LooperDispatcher(looper));
            Call(typeof(MainThread), "SetCustomImplementation",
                new Func<bool>(() => looper.IsMainThread), new Action<Action>(looper.Post));

            var appInfo = new HostAppInfo(appAssembly);
            var preferences = new FilePreferences(Path.Combine(dataFolder, "shared_prefs"));
            Call(typeof(AppInfo), "SetCurrent", appInfo);
            Call(typeof(Preferences), "SetDefault", preferences);
            Call(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(dataFolder, "secure_storage.json")));
            Call(typeof(FileSystem), "SetCurrent", new HostFileSystem(dataFolder));
            Call(typeof(Connectivity), "SetCurrent", new HostConnectivity());
            Call(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
            Call(typeof(DeviceDisplay), "SetCurrent", new HostDeviceDisplay());
            Microsoft.Maui.Controls.DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new FontNamedSizes());

            var versionTrackingType = typeof(VersionTracking).Assembly.GetType("Microsoft.Maui.ApplicationModel.VersionTrackingImplementation", true);
            var versionTracking = Activator.CreateInstance(versionTrackingType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { preferences, appInfo }, null);
            Call(typeof(VersionTracking), "SetDefault", versionTracking);

            var harmony = new Harmony("AndroidHost.Permissions");
            var permission = typeof(Permissions.BasePlatformPermission);
            harmony.Patch(permission.GetMethod(nameof(Permissions.BasePlatformPermission.CheckStatusAsync)), new HarmonyMethod(typeof(DeviceServices), nameof(Granted)));
            harmony.Patch(permission.GetMethod(nameof(Permissions.BasePlatformPermission.RequestAsync)), new HarmonyMethod(typeof(DeviceServices), nameof(Granted)));
            harmony.Patch(permission.GetMethod(nameof(Permissions.BasePlatformPermission.ShouldShowRationale)), new HarmonyMethod(typeof(DeviceServices), nameof(NoRationale)));
            harmony.Patch(permission.GetMethod(nameof(Permissions.BasePlatformPermission.EnsureDeclared)), new HarmonyMethod(typeof(DeviceServices), nameof(Declared)));
        }

        // Harmony prefixes: each sets the answer and skips MAUI's body, which only throws here.
        private static bool Granted(ref Task<PermissionStatus> __result)
        {
            __result = Task.FromResult(PermissionStatus.Granted);
            return false;
        }

        private static bool NoRationale(ref bool __result)
        {
            __result = false;
            return false;
        }

        private static bool Declared() => false;

        internal static void Call(Type type, string name, params object[] arguments)
        {
            var method = type.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingMethodException(type.FullName, name);
            method.Invoke(null, arguments);
        }
    }

    /// <summary>Named preference sets, one JSON file each, written on every change.</summary>
    public sealed class FilePreferences : IPreferences
    {
        private readonly string _folder;
        private readonly Dictionary<string, Dictionary<string, string>> _sets = new Dictionary<string, Dictionary<string, string>>();

        public FilePreferences(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool ContainsKey(string key, string sharedName = null)
        {
            lock (_sets)
            {
                return Load(sharedName).ContainsKey(key);
            }
        }

        public void Remove(string key, string sharedName = null)
        {
            lock (_sets)
            {
                if (Load(sharedName).Remove(key))
                {
                    Save(sharedName);
                }
            }
        }

        public void Clear(string sharedName = null)
        {
            lock (_sets)
            {
                Load(sharedName).Clear();
                Save(sharedName);
            }
        }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            lock (_sets)
            {
                if (value == null)
                {
                    Load(sharedName).Remove(key);
                }
                else
                {
                    Load(sharedName)[key] = ToText(value);
                }
                Save(sharedName);
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            lock (_sets)
            {
                return Load(sharedName).TryGetValue(key, out var text) ? FromText<T>(text) : defaultValue;
            }
        }

        private string FileOf(string sharedName) => Path.Combine(_folder, (string.IsNullOrEmpty(sharedName) ? "preferences" : sharedName) + ".json");

        private Dictionary<string, string> Load(string sharedName)
        {
            var name = sharedName ?? string.Empty;
            if (!_sets.TryGetValue(name, out var set))
            {
                var file = FileOf(sharedName);
                set = File.Exists(file)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                    : new Dictionary<string, string>();
                _sets[name] = set;
            }
            return set;
        }

        private void Save(string sharedName) => File.WriteAllText(FileOf(sharedName), JsonSerializer.Serialize(_sets[sharedName ?? string.Empty]));

        private static string ToText(object value)
        {
            switch (value)
            {
                case DateTime date:
                    return date.ToBinary().ToString(CultureInfo.InvariantCulture);
                case DateTimeOffset offset:
                    return offset.ToString("O", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static T FromText<T>(string text)
        {
            var type = typeof(T);
            object value;
            if (type == typeof(DateTime))
            {
                value = DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
            }
            else if (type == typeof(DateTimeOffset))
            {
                value = DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            else
            {
                value = Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
            }
            return (T)value;
        }
    }

    /// <summary>Secure storage as one JSON file in the app's data folder (the device keeps it encrypted).</summary>
    public sealed class FileSecureStorage : ISecureStorage
    {
        private readonly string _file;
        private readonly Dictionary<string, string> _values;

        public FileSecureStorage(string file)
        {
            _file = file;
            _values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                : new Dictionary<string, string>();
        }

        public Task<string> GetAsync(string key)
        {
            lock (_values)
            {
                return Task.FromResult(_values.TryGetValue(key, out var value) ? value : null);
            }
        }

        public Task SetAsync(string key, string value)
        {
            lock (_values)
            {
                // A null value is stored here, where MAUI's SecureStorage throws
                // ArgumentNullException.
                _values[key] = value;
                Save();
            }
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            lock (_values)
            {
                var removed = _values.Remove(key);
                Save();
                return removed;
            }
        }

        public void RemoveAll()
        {
            lock (_values)
            {
                _values.Clear();
                Save();
            }
        }

        /// <summary>
        /// Written unencrypted, unlike MAUI's Android SecureStorage, which encrypts each value.
        /// </summary>
        private void Save() => File.WriteAllText(_file, JsonSerializer.Serialize(_values));
    }

    /// <summary>The installed package's identity, read from the app's assembly.</summary>
    public sealed class HostAppInfo : IAppInfo
    {
        public HostAppInfo(Assembly appAssembly)
        {
            var name = appAssembly.GetName();
            var version = name.Version ?? new Version(1, 0, 0, 0);
            PackageName = name.Name.ToLowerInvariant();
            Name = appAssembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? name.Name;
            Version = new Version(version.Major, version.Minor, Math.Max(version.Build, 0));
            VersionString = Version.ToString();
            BuildString = Math.Max(version.Revision, 0).ToString(CultureInfo.InvariantCulture);
        }

        public string PackageName { get; }
        public string Name { get; }
        public string VersionString { get; }
        public Version Version { get; }
        public string BuildString { get; }
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

        /// <summary>
        /// Prints a line instead of opening the system settings screen as MAUI does.
        /// </summary>
        public void ShowSettingsUI() => Console.WriteLine("(the system's settings screen for this app opens)");
    }

    public sealed class HostFileSystem : IFileSystem
    {
        public HostFileSystem(string dataFolder)
        {
            AppDataDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "files")).FullName;
            CacheDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;
        }

        public string CacheDirectory { get; }
        public string AppDataDirectory { get; }

        // The package's files are the ones shipped beside the program.
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>A device on Wi-Fi with internet access.</summary>
    public sealed class HostConnectivity : IConnectivity
    {
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
        /// <summary>
        /// Never raised here, unlike MAUI's, which fires when the network changes.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add { }
            remove { }
        }
    }

    /// <summary>An Android tablet.</summary>
    public sealed class HostDeviceInfo : IDeviceInfo
    {
        public string Model => "Host";
        public string Manufacturer => "AndroidHost";
        public string Name => Environment.MachineName;
        public string VersionString => "14";
        public Version Version => new Version(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Tablet;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    /// <summary>The device's screen: as wide as the host's screenshot, phone-shaped, upright.</summary>
    public sealed class HostDeviceDisplay : IDeviceDisplay
    {
        public const int Width = 720;

        /// <summary>
        /// Only stored; the screen is not kept on, unlike MAUI's.
        /// </summary>
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new DisplayInfo(Width, 1280, 2, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
        /// <summary>
        /// Never raised here, unlike MAUI's, which fires when the display changes.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged
        {
            add { }
            remove { }
        }
    }
}
