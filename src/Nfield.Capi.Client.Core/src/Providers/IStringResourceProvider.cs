/*
 * Contract exposing the fallback language as a read-only string.
 */
namespace Nfield.Capi.Client.Core.Providers
{
    public interface IStringResourceProvider
    {
        string LanguageFallback { get; }
    }
}
