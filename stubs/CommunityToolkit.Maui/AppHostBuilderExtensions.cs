// Stand-in for CommunityToolkit.Maui's app-builder registration (UseMauiCommunityToolkit). The
// toolkit parts here need no services, so registering is a no-op kept for the builder chain.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

// The app imports these toolkit namespaces without using a type from them.
namespace CommunityToolkit.Maui.Views
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    internal static class NamespaceMarker
    {
    }
}
