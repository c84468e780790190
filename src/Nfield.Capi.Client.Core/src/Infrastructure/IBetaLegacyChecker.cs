/*
 * Reports beta and legacy flags.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface IBetaLegacyChecker
    {
        bool IsBeta { get; }
        bool IsLegacy { get; }
    }
}
