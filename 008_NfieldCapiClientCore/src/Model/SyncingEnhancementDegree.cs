/*
 * Lowercase string constants naming the three syncing enhancement degrees: low, medium and high.
 */
namespace Nfield.Capi.Client.Core.Model
{
    public static class SyncingEnhancementDegree
    {
        public const string Low = "low";
        public const string Medium = "medium";
        public const string High = "high";
    }
}
