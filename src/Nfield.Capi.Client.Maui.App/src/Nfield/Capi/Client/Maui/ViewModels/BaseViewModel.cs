using System.ComponentModel;
using System.Runtime.CompilerServices;
using Nfield.Capi.Client.Maui.Views;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Maui.ViewModels;

/// <summary>
/// Base of every screen's view model: change notification, the page title, and the busy state the
/// command factory sets while a command runs (BaseContentView shows its overlay from ShowBusy,
/// with LoadingText, and its shadow strip from HasShadow).
/// </summary>
public class BaseViewModel : INotifyPropertyChanged, IBusiable
{
    private string _title = string.Empty;
    private bool _isBusy;
    private bool _showBusy;
    private bool _hasShadow;
    private string _loadingText = string.Empty;
    private IMainNavigationPage _rootPage;

    public event PropertyChangedEventHandler PropertyChanged;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public bool ShowBusy
    {
        get => _showBusy;
        set => SetProperty(ref _showBusy, value);
    }

    public bool HasShadow
    {
        get => _hasShadow;
        set => SetProperty(ref _hasShadow, value);
    }

    public string LoadingText
    {
        get => _loadingText;
        set => SetProperty(ref _loadingText, value);
    }

    /// <summary>
    /// The app's navigation shell, resolved on first use because it is bound after the view models
    /// of the first page are built.
    /// </summary>
    internal IMainNavigationPage RootPage
    {
        get => _rootPage ??= DependencyResolverProvider.Current.Resolve<IMainNavigationPage>();
        set => _rootPage = value;
    }

    /// <summary>
    /// Stores the value and raises PropertyChanged only when it differs from the old one.
    /// </summary>
    protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
    {
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
        {
            return false;
        }

        backingStore = value;
        onChanged?.Invoke();
        OnPropertyChanged(propertyName);
        return true;
    }

    public void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
