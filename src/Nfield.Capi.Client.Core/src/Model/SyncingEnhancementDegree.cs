/*
 * Two parallel classes describe the same three degrees, Low, Medium and High. One holds an integer
 * for each degree and the other holds its lowercase name, and members correspond by name.
 */
namespace Nfield.Capi.Client.Core.Model
{
    public static class SyncingEnhancementDegreeValue
    {
        public const int Low = 1;
        public const int Medium = 10;
        public const int High = 20;
    }

    public static class SyncingEnhancementDegree
    {
        public const string Low = "low";
        public const string Medium = "medium";
        public const string High = "high";
    }
}
