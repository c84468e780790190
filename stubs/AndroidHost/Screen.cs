// Stands in for the device's screen and touch input: MAUI's platform window and its dialogs. The
// current page is shown as text (title, labels, entries, buttons, list rows, alerts, toasts, the
// web page's address), or an activity the app started over it (its texts and buttons), each thing
// that can be touched numbered; typed lines tap, type, pick a row or an option, answer an alert and
// go back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace AndroidHost
{
    public sealed class Screen
    {
        private readonly List<Dialog> _dialogs = new List<Dialog>();
        private readonly List<string> _toasts = new List<string>();
        private Dictionary<int, Func<string, string>> _touchables = new Dictionary<int, Func<string, string>>();
        private HashSet<int> _textInputs = new HashSet<int>();
        private readonly HashSet<WebView> _watched = new HashSet<WebView>();
        private StringBuilder _text;

        private static readonly MethodInfo FlushPendingActions =
            typeof(Page).GetMethod("FlushPendingActions", BindingFlags.Instance | BindingFlags.NonPublic);

        public Window Window { get; private set; }

        /// <summary>
        /// Gives the activity the app started over its main one while it is open, else null; the
        /// screen shows it in place of the app's page.
        /// </summary>
        public Func<Android.App.Activity> StartedActivity { get; set; }

        /// <summary>
        /// What the platform does when an activity starts: asks the app for its window, in a
        /// context whose services also answer MAUI's alert, action-sheet and prompt requests.
        /// Runs on the main thread.
        /// </summary>
        public Window OpenWindow(IApplication application, IServiceProvider services)
        {
            var context = new MauiContext(new ScreenServices(services, this));
            var window = (Window)application.CreateWindow(new ActivationState(context));
            var handler = new ScreenWindowHandler();
            handler.SetMauiContext(context);
            ((IElement)window).Handler = handler;
            Window = window;
            ShowPages();
            return window;
        }

        /// <summary>
        /// Gives every page the window holds a handler, as the platform does for the pages it
        /// shows: a page with one is "platform enabled" and its queued dialogs go out.
        /// </summary>
        private void ShowPages()
        {
            var pages = new Stack<Page>(Window.Page == null ? Array.Empty<Page>() : new[] { Window.Page });
            foreach (var modal in Window.Page?.Navigation.ModalStack ?? Array.Empty<Page>())
            {
                pages.Push(modal);
            }
            while (pages.Count > 0)
            {
                var page = pages.Pop();
                if (page.Handler == null)
                {
                    IViewHandler handler = page is IStackNavigationView ? new ScreenNavigationHandler() : new ScreenPageHandler();
                    handler.SetMauiContext(Window.Handler.MauiContext);
                    page.Handler = handler;
                    // MAUI keeps a page's dialogs asked for before this until the page is navigated
                    // to; the platform shows it now, so they go out.
                    FlushPendingActions.Invoke(page, new object[] { page, EventArgs.Empty });
                }
                switch (page)
                {
                    case FlyoutPage flyout:
                        pages.Push(flyout.Flyout);
                        pages.Push(flyout.Detail);
                        break;
                    case NavigationPage navigation:
                        foreach (var child in navigation.Navigation.NavigationStack)
                        {
                            pages.Push(child);
                        }
                        break;
                    case TabbedPage tabbed:
                        foreach (var child in tabbed.Children)
                        {
                            pages.Push(child);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A dialog the device shows for the app outside MAUI: answered by one of its choices (the
        /// back key gives cancel); gone from the screen once isOpen says so. Main thread.
        /// </summary>
        public void ShowDialog(string title, string message, string[] choices, string cancel, Action<string> answered, Func<bool> isOpen)
        {
            Open(new Dialog(title, message, choices, cancel, answered) { IsOpen = isOpen });
        }

        public void ShowToast(string text)
        {
            lock (_toasts)
            {
                _toasts.Add(text);
            }
        }

        /// <summary>The screen as text; the numbers shown are the ones Execute takes. Main thread.</summary>
        public string Render()
        {
            if (Window != null)
            {
                ShowPages();
            }
            _text = new StringBuilder();
            _touchables = new Dictionary<int, Func<string, string>>();
            _textInputs = new HashSet<int>();
            var activity = StartedActivity?.Invoke();
            var page = Window?.Page == null ? null : CurrentPage(Window);
            if (page == null && activity == null)
            {
                return "(blank screen)";
            }
            Line("== " + (activity != null ? activity.GetType().Name : (page.Title ?? string.Empty) + (page.IsBusy ? " (busy)" : string.Empty)) + " ==");
            _dialogs.RemoveAll(d => !d.IsOpen());
            if (_dialogs.Count > 0)
            {
                RenderDialog(_dialogs[_dialogs.Count - 1]);
            }
            else if (activity != null)
            {
                Describe(activity.ContentView);
            }
            else
            {
                RenderBars(page);
                Describe(page, true);
            }
            lock (_toasts)
            {
                foreach (var toast in _toasts)
                {
                    Line("toast: " + toast);
                }
                _toasts.Clear();
            }
            return _text.ToString().TrimEnd();
        }

        /// <summary>
        /// Carries out one typed line: "tap N", "type N text", "pick N [choice]", "back".
        /// Returns what went wrong, or null. Main thread.
        /// </summary>
        public string Execute(string line)
        {
            var parts = (line ?? string.Empty).Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }
            var verb = parts[0].ToLowerInvariant();
            if (verb == "back")
            {
                return Back();
            }
            if ((verb == "tap" || verb == "pick" || verb == "type") && parts.Length > 1
                && int.TryParse(parts[1], out var number))
            {
                if (!_touchables.TryGetValue(number, out var touch))
                {
                    return "nothing numbered " + number + " on the screen";
                }
                if ((verb == "type") != _textInputs.Contains(number))
                {
                    return verb == "type" ? "nothing to type into at " + number : "type N text to fill " + number;
                }
                return touch(parts.Length > 2 ? parts[2] : (verb == "type" ? string.Empty : null));
            }
            return "type: tap N | type N text | pick N [choice] | back | hook NAME [argument] | show | quit";
        }

        private string Back()
        {
            if (_dialogs.Count > 0)
            {
                _dialogs[_dialogs.Count - 1].Dismiss();
                return null;
            }
            var activity = StartedActivity?.Invoke();
            if (activity != null)
            {
                activity.OnBackPressed();
                return null;
            }
            var flyout = FlyoutOf(Window?.Page);
            if (flyout != null && flyout.IsPresented)
            {
                flyout.IsPresented = false;
                return null;
            }
            return ((IWindow)Window).BackButtonClicked() ? null : "back: nothing left to go back to";
        }

        private static Page CurrentPage(Window window)
        {
            var modal = window.Page.Navigation.ModalStack.LastOrDefault();
            return Innermost(modal ?? window.Page);
        }

        private static Page Innermost(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    return flyout.IsPresented ? Innermost(flyout.Flyout) : Innermost(flyout.Detail);
                case NavigationPage navigation:
                    return navigation.CurrentPage == null ? navigation : Innermost(navigation.CurrentPage);
                case TabbedPage tabbed:
                    return tabbed.CurrentPage == null ? tabbed : Innermost(tabbed.CurrentPage);
                default:
                    return page;
            }
        }

        private static FlyoutPage FlyoutOf(Page page)
        {
            while (page != null && page is not FlyoutPage)
            {
                page = (page as NavigationPage)?.CurrentPage ?? (page as TabbedPage)?.CurrentPage;
            }
            return page as FlyoutPage;
        }

        private void RenderBars(Page page)
        {
            var flyout = Window.Page.Navigation.ModalStack.Count > 0 ? null : FlyoutOf(Window.Page);
            if (flyout != null && !flyout.IsPresented)
            {
                Touchable("menu", _ => { flyout.IsPresented = true; return null; });
            }
            for (Element element = page; element != null; element = element.Parent)
            {
                if (element is TabbedPage tabbed)
                {
                    foreach (var child in tabbed.Children)
                    {
                        var tab = child;
                        Touchable("tab \"" + tab.Title + "\"" + (tab == tabbed.CurrentPage ? " (shown)" : string.Empty),
                            _ => { tabbed.CurrentPage = tab; return null; });
                    }
                }
            }
            foreach (var item in page.ToolbarItems.Where(i => i.IsEnabled))
            {
                Touchable("toolbar \"" + item.Text + "\"", _ => { ((IMenuItemController)item).Activate(); return null; });
            }
        }

        private void Describe(Element element, bool isRoot = false)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var enabled = element is not VisualElement v || v.IsEnabled;
            var off = enabled ? string.Empty : " (off)";
            switch (element)
            {
                case Label label:
                    // Only the label's own tap recognizer gets a number; the spans' tap
                    // recognizers are never fired here, unlike on the device, where touching a
                    // span fires its recognizer.
                    var text = label.FormattedText != null
                        ? string.Concat(label.FormattedText.Spans.Select(s => s.Text))
                        : label.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        DescribeTapped(label, text);
                    }
                    return;
                case Button button:
                    Touchable("button \"" + button.Text + "\"" + off, _ => enabled ? Press(button) : "it is off");
                    return;
                case ImageButton imageButton:
                    Touchable("image button " + (imageButton.AutomationId ?? imageButton.Source?.ToString()) + off,
                        _ => enabled ? Press(imageButton) : "it is off");
                    return;
                // Typing sets the whole text in one step, so TextChanged fires once and Completed
                // never fires, unlike the device's keyboard, which changes the text key by key and
                // fires Completed on its return key.
                case Entry entry:
                    Touchable("entry \"" + entry.Placeholder + "\" = \"" + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + "\"" + off,
                        input => { if (!enabled) return "it is off"; entry.Text = input; return null; }, true);
                    return;
                case Editor editor:
                    Touchable("editor \"" + editor.Placeholder + "\" = \"" + editor.Text + "\"" + off,
                        input => { if (!enabled) return "it is off"; editor.Text = input; return null; }, true);
                    return;
                case Picker picker:
                    DescribePicker(picker, enabled);
                    return;
                case RadioButton radio:
                    Touchable("radio \"" + radio.Content + "\"" + (radio.IsChecked ? " (on)" : string.Empty) + off,
                        _ => { if (!enabled) return "it is off"; radio.IsChecked = true; return null; });
                    return;
                case CheckBox check:
                    Touchable("check box" + (check.IsChecked ? " (on)" : string.Empty) + off,
                        _ => { if (!enabled) return "it is off"; check.IsChecked = !check.IsChecked; return null; });
                    return;
                case Switch toggle:
                    Touchable("switch" + (toggle.IsToggled ? " (on)" : string.Empty) + off,
                        _ => { if (!enabled) return "it is off"; toggle.IsToggled = !toggle.IsToggled; return null; });
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Line("(working...)");
                    }
                    return;
                case WebView webView:
                    Watch(webView);
                    Touchable("web page: " + AddressOf(webView.Source), url => Navigate(webView, url), true);
                    return;
                case ListView list:
                    DescribeList(list);
                    return;
                case ViewCell cell:
                    Describe(cell.View);
                    return;
                case TextCell textCell:
                    Line(textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? string.Empty : " | " + textCell.Detail));
                    return;
                case Page page when !isRoot:
                    return;
            }
            if (element is View view && !isRoot && TapOf(view) != null)
            {
                DescribeTapped(view, "(tap)");
            }
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            {
                Describe(child);
            }
        }

        /// <summary>An Android view and the ones it holds, as far as a person sees them.</summary>
        private void Describe(Android.Views.View view)
        {
            if (view == null || view.Visibility != Android.Views.ViewStates.Visible)
            {
                return;
            }
            switch (view)
            {
                case Android.Widget.Button button:
                    Touchable("button \"" + button.Text + "\"", _ => { button.PerformClick(); return null; });
                    return;
                case Android.Widget.TextView text:
                    if (!string.IsNullOrWhiteSpace(text.Text))
                    {
                        Line(text.Text);
                    }
                    return;
                case Android.Views.ViewGroup group:
                    for (var index = 0; index < group.ChildCount; index++)
                    {
                        Describe(group.GetChildAt(index));
                    }
                    return;
            }
        }

        private void DescribeTapped(View view, string text)
        {
            var tap = TapOf(view);
            if (tap == null)
            {
                Line(text);
            }
            else
            {
                Touchable(text, _ => { SendTapped(tap, view); return null; });
            }
        }

        private void DescribePicker(Picker picker, bool enabled)
        {
            var choices = picker.ItemsSource != null
                ? picker.ItemsSource.Cast<object>().Select(picker.ItemDisplayBinding == null ? (Func<object, string>)(o => o?.ToString()) : (o => DisplayOf(picker, o))).ToList()
                : picker.Items.ToList();
            var shown = picker.SelectedIndex >= 0 && picker.SelectedIndex < choices.Count ? choices[picker.SelectedIndex] : string.Empty;
            Touchable("picker \"" + picker.Title + "\" = \"" + shown + "\" (choices: "
                + string.Join(" | ", choices.Select((c, i) => (i + 1) + " " + c)) + ")" + (enabled ? string.Empty : " (off)"),
                input =>
                {
                    if (!enabled)
                    {
                        return "it is off";
                    }
                    if (!int.TryParse(input, out var choice) || choice < 1 || choice > choices.Count)
                    {
                        return "pick N and a choice from 1 to " + choices.Count;
                    }
                    picker.SelectedIndex = choice - 1;
                    return null;
                });
        }

        private static string DisplayOf(Picker picker, object item)
        {
            var probe = new Label { BindingContext = item };
            probe.SetBinding(Label.TextProperty, picker.ItemDisplayBinding);
            return probe.Text;
        }

        private void DescribeList(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var index = 0; index < items.Count; index++)
            {
                var row = index;
                var cell = items[row];
                Touchable("row", _ => { list.NotifyRowTapped(row, cell); return null; });
                var start = _text.Length;
                Describe(cell);
                // A row reads as one line: its texts joined, its own touchables after it.
                var rowText = _text.ToString(start, _text.Length - start).TrimEnd();
                _text.Length = start;
                _text.Length -= Environment.NewLine.Length;
                _text.Append(' ').AppendLine(string.Join(" | ", rowText.Split(Environment.NewLine).Where(s => s.Length > 0)));
            }
            if (items.Count == 0)
            {
                Line("(empty list)");
            }
        }

        private void RenderDialog(Dialog dialog)
        {
            Line("ALERT " + dialog.Title);
            if (!string.IsNullOrEmpty(dialog.Message))
            {
                Line(dialog.Message);
            }
            if (dialog.IsPrompt)
            {
                Touchable("entry \"" + dialog.Placeholder + "\" = \"" + dialog.Input + "\"", input => { dialog.Input = input; return null; }, true);
            }
            foreach (var choice in dialog.Choices)
            {
                var answer = choice;
                Touchable("button \"" + answer + "\"", _ => { dialog.Answer(answer); return null; });
            }
        }

        private static string Press(Button button)
        {
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
            return null;
        }

        private static string Press(ImageButton button)
        {
            ((IButtonController)button).SendPressed();
            ((IButtonController)button).SendReleased();
            ((IButtonController)button).SendClicked();
            return null;
        }

        /// <summary>
        /// Only the first tap recognizer is used, and its NumberOfTapsRequired is ignored: one
        /// "tap" fires a recognizer that needs a double tap on the device, and any further tap
        /// recognizers on the view never fire.
        /// </summary>
        private static TapGestureRecognizer TapOf(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        private static void SendTapped(TapGestureRecognizer tap, View view)
        {
            typeof(TapGestureRecognizer)
                .GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(tap, new object[] { view, null });
        }

        /// <summary>
        /// As the platform's web view loads each source the app gives it: the page is opened in a
        /// browser at its address, and the web view reports navigating to it and, unless the app
        /// cancels, having navigated there.
        /// </summary>
        private void Watch(WebView webView)
        {
            if (!_watched.Add(webView))
            {
                return;
            }
            webView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName && webView.Source is UrlWebViewSource source)
                {
                    webView.Dispatcher.Dispatch(() => Navigate(webView, source.Url));
                }
            };
            if (webView.Source is UrlWebViewSource first)
            {
                webView.Dispatcher.Dispatch(() => Navigate(webView, first.Url));
            }
        }

        /// <summary>
        /// "type N address": the page in the browser went to this address (a link, a form or its
        /// script), which the web view reports as the platform's does.
        /// </summary>
        private static string Navigate(WebView webView, string url)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, webView.Source, url);
            ((IWebViewController)webView).SendNavigating(navigating);
            if (!navigating.Cancel)
            {
                ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, webView.Source, url, WebNavigationResult.Success));
            }
            return null;
        }

        private static string AddressOf(WebViewSource source)
        {
            switch (source)
            {
                case UrlWebViewSource url:
                    return url.Url;
                case HtmlWebViewSource html:
                    return "(html page" + (string.IsNullOrEmpty(html.BaseUrl) ? string.Empty : " at " + html.BaseUrl) + ")";
                default:
                    return "(none)";
            }
        }

        private void Touchable(string text, Func<string, string> touch, bool takesText = false)
        {
            var number = _touchables.Count + 1;
            _touchables[number] = touch;
            if (takesText)
            {
                _textInputs.Add(number);
            }
            Line("[" + number + "] " + text);
        }

        private void Line(string text) => _text.AppendLine(text);

        private Task<bool> OnAlert(Page page, AlertArguments arguments)
        {
            var done = new TaskCompletionSource<bool>();
            var choices = new[] { arguments.Accept, arguments.Cancel }.Where(c => c != null).ToArray();
            Open(new Dialog(arguments.Title, arguments.Message, choices, arguments.Cancel,
                answer => done.TrySetResult(answer != null && answer == arguments.Accept && answer != arguments.Cancel)));
            return done.Task;
        }

        private Task<string> OnActionSheet(Page page, ActionSheetArguments arguments)
        {
            var done = new TaskCompletionSource<string>();
            var choices = new[] { arguments.Destruction }.Concat(arguments.Buttons ?? Enumerable.Empty<string>())
                .Concat(new[] { arguments.Cancel }).Where(c => c != null).ToArray();
            Open(new Dialog(arguments.Title, null, choices, arguments.Cancel, answer => done.TrySetResult(answer)));
            return done.Task;
        }

        private Task<string> OnPrompt(Page page, PromptArguments arguments)
        {
            var done = new TaskCompletionSource<string>();
            Dialog dialog = null;
            dialog = new Dialog(arguments.Title, arguments.Message, new[] { arguments.Accept, arguments.Cancel }.Where(c => c != null).ToArray(),
                arguments.Cancel, answer => done.TrySetResult(answer == arguments.Accept ? dialog.Input : null))
            {
                IsPrompt = true,
                Placeholder = arguments.Placeholder,
                Input = arguments.InitialValue ?? string.Empty,
            };
            Open(dialog);
            return done.Task;
        }

        private void Open(Dialog dialog)
        {
            dialog.Closed = () => _dialogs.Remove(dialog);
            _dialogs.Add(dialog);
        }

        private sealed class Dialog
        {
            private readonly Action<string> _answered;
            private readonly string _cancel;

            public Dialog(string title, string message, string[] choices, string cancel, Action<string> answered)
            {
                Title = title;
                Message = message;
                Choices = choices;
                _cancel = cancel;
                _answered = answered;
            }

            public string Title { get; }
            public string Message { get; }
            public string[] Choices { get; }
            public bool IsPrompt { get; init; }
            public string Placeholder { get; init; }
            public string Input { get; set; }
            public Action Closed { get; set; }
            public Func<bool> IsOpen { get; init; } = () => true;

            public void Answer(string choice)
            {
                Closed();
                _answered(choice);
            }

            // The device's back key closes a dialog as its cancel button would.
            public void Dismiss() => Answer(_cancel);
        }

        /// <summary>The app's services, plus the screen's answers to MAUI's dialog requests.</summary>
        private sealed class ScreenServices : IServiceProvider, IKeyedServiceProvider
        {
            // The keys MAUI's AlertManager looks its dialog handlers up under.
            private const string DisplayAlertKey = "Microsoft.Maui.Controls.DisplayAlert";
            private const string DisplayActionSheetKey = "Microsoft.Maui.Controls.DisplayActionSheet";
            private const string DisplayPromptKey = "Microsoft.Maui.Controls.DisplayPrompt";

            private readonly IServiceProvider _services;
            private readonly Screen _screen;

            public ScreenServices(IServiceProvider services, Screen screen)
            {
                _services = services;
                _screen = screen;
            }

            public object GetService(Type serviceType) => _services.GetService(serviceType);

            public object GetKeyedService(Type serviceType, object serviceKey)
            {
                switch (serviceKey as string)
                {
                    case DisplayAlertKey when serviceType == typeof(Func<Page, AlertArguments, Task<bool>>):
                        return new Func<Page, AlertArguments, Task<bool>>(_screen.OnAlert);
                    case DisplayActionSheetKey when serviceType == typeof(Func<Page, ActionSheetArguments, Task<string>>):
                        return new Func<Page, ActionSheetArguments, Task<string>>(_screen.OnActionSheet);
                    case DisplayPromptKey when serviceType == typeof(Func<Page, PromptArguments, Task<string>>):
                        return new Func<Page, PromptArguments, Task<string>>(_screen.OnPrompt);
                }
                return (_services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
            }

            public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
                GetKeyedService(serviceType, serviceKey)
                ?? throw new InvalidOperationException("No service for " + serviceType + " under " + serviceKey);
        }

        /// <summary>A shown page: there is no native view behind it.</summary>
        private sealed class ScreenPageHandler : ViewHandler<IView, object>
        {
            public ScreenPageHandler()
                : base(new PropertyMapper<IView, ScreenPageHandler>())
            {
            }

            protected override object CreatePlatformView() => new object();
        }

        /// <summary>A navigation page's stack: a requested change is done at once, as shown.</summary>
        private sealed class ScreenNavigationHandler : ViewHandler<IStackNavigationView, object>
        {
            public ScreenNavigationHandler()
                : base(new PropertyMapper<IStackNavigationView, ScreenNavigationHandler>(),
                    new CommandMapper<IStackNavigationView, ScreenNavigationHandler>
                    {
                        [nameof(IStackNavigation.RequestNavigation)] = (handler, view, request) =>
                            handler.Dispatcher().Dispatch(() => view.NavigationFinished(((NavigationRequest)request).NavigationStack)),
                    })
            {
            }

            private Microsoft.Maui.Dispatching.IDispatcher Dispatcher() => Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread();

            protected override object CreatePlatformView() => new object();
        }

        /// <summary>The platform window: there is no native view behind it.</summary>
        private sealed class ScreenWindowHandler : ElementHandler<IWindow, object>
        {
            public ScreenWindowHandler()
                : base(new PropertyMapper<IWindow, ScreenWindowHandler>())
            {
            }

            protected override object CreatePlatformElement() => new object();
        }
    }
}
