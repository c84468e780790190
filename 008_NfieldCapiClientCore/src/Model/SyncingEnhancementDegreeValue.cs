/*
 * Integer constants for three degrees: Low is 1, Medium 10 and High 20.
 */
namespace Nfield.Capi.Client.Core.Model
{
    public static class SyncingEnhancementDegreeValue
    {
        public const int Low = 1;
        public const int Medium = 10;
        public const int High = 20;
    }
}
