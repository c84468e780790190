using System;
using System.Linq;
using TordeRia.Nfield.Quota;

namespace TordeRia.Nfield.Core.Shared.Quota
{
    /// <summary>
    /// Decides whether a traversed quota tree (counted levels marked IsQuotaCounted) is overshot,
    /// the rules the older client's QuotaOvershootCalculator held.
    /// </summary>
    public static class QuotaOvershootHelper
    {
        /// <summary>
        /// Order matters: the leaf check reads raw counts, the later checks read
        /// MinimumRequiredFilling, which CalculateMinimumRequiredFilling sets first.
        /// </summary>
        public static bool HasOvershoot(IQuotaLevel quotaTree)
        {
            Ensure.ArgumentNotNull(quotaTree, "quotaTree");

            if (IsLeafCountedNode(quotaTree) && IsQuotaExceeded(quotaTree))
            {
                return true;
            }

            CalculateMinimumRequiredFilling(quotaTree);

            if (!(quotaTree.Target != null && quotaTree.MinimumRequiredFilling > quotaTree.Target))
            {
                return false;
            }

            return !CountedInAttributesThatAreNotExceeded(quotaTree);
        }

        private static bool CountedInAttributesThatAreNotExceeded(IQuotaLevel level)
        {
            foreach (var attribute in level.AttributesAsInterface)
            {
                var sumOfChildren = SumOfMrfOfLevelsUnderAttribute(attribute);
                if (!(sumOfChildren <= level.Target) && IsCountedNode(level) && InnerLevelsExceedTarget(attribute))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool InnerLevelsExceedTarget(IQuotaAttribute attribute)
        {
            foreach (var childLevel in attribute.LevelsAsInterface)
            {
                if (IsCountedNode(childLevel) && IsLeafCountedNode(childLevel) && IsQuotaExceeded(childLevel))
                {
                    return true;
                }

                if (!CountedInAttributesThatAreNotExceeded(childLevel))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// MRF = max(Target, SuccessfulCount, largest per-attribute sum of child MRFs), nulls as 0;
        /// children are done before their parent.
        /// </summary>
        private static void CalculateMinimumRequiredFilling(IQuotaLevel level)
        {
            foreach (var childLevel in level.AttributesAsInterface.SelectMany(attribute => attribute.LevelsAsInterface))
            {
                CalculateMinimumRequiredFilling(childLevel);
            }

            var maxOvershoot = Math.Max(level.Target ?? 0, level.SuccessfulCount ?? 0);
            level.MinimumRequiredFilling = level.AttributesAsInterface.Any()
                ? Math.Max(maxOvershoot, level.AttributesAsInterface.Select(SumOfMrfOfLevelsUnderAttribute).Max())
                : maxOvershoot;
        }

        private static int SumOfMrfOfLevelsUnderAttribute(IQuotaAttribute attribute)
        {
            return attribute.LevelsAsInterface.Sum(level => level.MinimumRequiredFilling);
        }

        private static bool IsQuotaExceeded(IQuotaLevel level)
        {
            return level.Target != null && level.SuccessfulCount > level.Target;
        }

        /// <summary>
        /// A level none of whose child levels is counted (or that has none) is a counted leaf.
        /// </summary>
        private static bool IsLeafCountedNode(IQuotaLevel level)
        {
            return level.AttributesAsInterface.SelectMany(attribute => attribute.LevelsAsInterface).All(childLevel => !IsCountedNode(childLevel));
        }

        private static bool IsCountedNode(IQuotaLevel level)
        {
            return level.IsQuotaCounted.GetValueOrDefault();
        }
    }
}
