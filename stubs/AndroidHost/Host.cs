// Stands in for the Android device running the app: its main thread, the Essentials the platform
// provides, and the screen (which also shows the device's own dialogs and toasts), installed
// before the app starts.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.ApplicationModel;

namespace AndroidHost
{
    public sealed class Host
    {
        private Host(MainLooper looper)
        {
            Looper = looper;
            Screen = new Screen();
        }

        public MainLooper Looper { get; }
        public Screen Screen { get; }

        /// <summary>The app's running main activity.</summary>
        public Activity Activity { get; set; }

        /// <summary>Installs the main thread and the device services; the app's files go under dataFolder.</summary>
        public static Host Install(string dataFolder, Assembly appAssembly)
        {
            var looper = new MainLooper();
            DeviceServices.Install(dataFolder, appAssembly, looper);
            Device.DataDirectory = dataFolder;
            Device.PackageName = AppInfo.PackageName;
            var host = new Host(looper);
            DeviceServices.Call(typeof(Launcher), "SetDefault", new HostLauncher());
            DeviceServices.Call(typeof(Microsoft.Maui.Media.Screenshot), "SetDefault", new HostScreenshot(host.Screen, looper));
            Dialog.Shown += (sender, _) =>
            {
                if (sender is AlertDialog alert)
                {
                    looper.Post(() => host.Show(alert));
                }
            };
            Toast.Shown += (_, toast) => host.Screen.ShowToast(toast.Text);
            host.Screen.StartedActivity = () => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is { IsFinishing: false } top
                && host.Activity != null && top != host.Activity ? top : null;
            return host;
        }

        private void Show(AlertDialog alert)
        {
            var buttons = alert.Buttons;
            buttons.TryGetValue(DialogButtonType.Negative, out var cancel);
            Screen.ShowDialog(alert.Title, alert.Message, buttons.Values.ToArray(), cancel,
                answer =>
                {
                    if (answer == null)
                    {
                        alert.Dismiss();
                    }
                    else
                    {
                        alert.Click(buttons.First(b => b.Value == answer).Key);
                    }
                },
                () => alert.IsShowing);
        }

        public Task<string> Render() => Looper.Run(Screen.Render);

        public Task<string> Execute(string line)
        {
            var parts = (line ?? string.Empty).Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            return Looper.Run(() => parts.Length > 1 && parts[0] == "hook" ? Hook(parts[1], parts.Length > 2 ? parts[2] : null) : Screen.Execute(line));
        }

        /// <summary>
        /// Calls the running activity's method exported under the name, as the UI-test
        /// instrumentation does, with the argument converted to its parameter; gives what it
        /// returns. Main thread.
        /// </summary>
        private string Hook(string name, string argument)
        {
            var method = Activity?.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttributes<Java.Interop.ExportAttribute>().Any(a => a.Name == name));
            if (method == null)
            {
                return "no hook exported as " + name;
            }
            var arguments = method.GetParameters().Select(p => Convert.ChangeType(argument, p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            var result = method.Invoke(method.IsStatic ? null : Activity, arguments);
            return name + ": " + (method.ReturnType == typeof(void) ? "done" : result);
        }

        /// <summary>
        /// The screen on the console: it is printed whenever it changes, and each typed line is
        /// carried out on it, until "quit" or the end of the input.
        /// </summary>
        public async Task RunConsole(TextReader input, TextWriter output)
        {
            var shown = string.Empty;
            var gate = new SemaphoreSlim(1);
            async Task Show(bool always)
            {
                await gate.WaitAsync();
                try
                {
                    var screen = await Render();
                    if (always || screen != shown)
                    {
                        shown = screen;
                        output.WriteLine();
                        output.WriteLine(screen);
                    }
                }
                finally
                {
                    gate.Release();
                }
            }
            await Show(true);
            var stop = new CancellationTokenSource();
            var watch = Task.Run(async () =>
            {
                while (!stop.IsCancellationRequested)
                {
                    await Show(false);
                    await Task.Delay(300);
                }
            });
            string line;
            while ((line = await input.ReadLineAsync()) != null && line.Trim() != "quit")
            {
                var always = line.Trim().Length == 0 || line.Trim() == "show";
                if (!always)
                {
                    var problem = await Execute(line);
                    if (problem != null)
                    {
                        output.WriteLine(problem);
                    }
                    await Task.Delay(200);
                }
                await Show(always);
            }
            stop.Cancel();
            await watch;
        }

        /// <summary>Waits until the screen shows the text, and returns the screen.</summary>
        public async Task<string> WaitFor(string text, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (true)
            {
                var screen = await Render();
                if (screen.Contains(text, StringComparison.Ordinal))
                {
                    return screen;
                }
                if (DateTime.UtcNow > until)
                {
                    throw new TimeoutException("The screen did not show \"" + text + "\":\n" + screen);
                }
                await Task.Delay(100);
            }
        }
    }
}
