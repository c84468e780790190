/*
 * Decides whether a sample record would overshoot a survey's quotas. Each call loads a fresh quota
 * tree through the factory. A MinimumRequiredFilling is then computed bottom-up and written onto
 * every level; the later checks read those stored values, so the fill step must run first. The
 * tree overshoots when its root has no counted child levels and already has more successes than
 * its target. It also overshoots when the root's filling exceeds its target and a counted level
 * under it is found exceeded.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine;
    using TordeRia.Nfield.Quota;

    [Binding(typeof(IQuotaOvershootCalculator), Behavior = BindingBehavior.Singleton)]
    public class QuotaOvershootCalculator : MarshalByRefObject, IQuotaOvershootCalculator
    {
        private IQuotaLoaderFactory _quotaLoaderFactory;

        public QuotaOvershootCalculator(IQuotaLoaderFactory quotaLoaderFactory)
        {
            Ensure.ArgumentNotNull(quotaLoaderFactory, "quotaLoaderFactory");

            _quotaLoaderFactory = quotaLoaderFactory;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public bool HasOvershoot(string domainId, string surveyId, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            // The domainId is currently ignored
            return HasOvershoot(_quotaLoaderFactory.Create().Load(surveyId, sampleRecord));
        }

        /// <summary>
        /// The direct count test only applies when no child level is counted; otherwise the verdict
        /// rests on computed fillings. Example: Target 10 and SuccessfulCount 11 with no counted
        /// child levels returns true before any filling is computed.
        /// </summary>
        private static bool HasOvershoot(IQuotaLevel quotaTree)
        {
            // The target is reached
            if (IsLeafCountedNode(quotaTree) && TargetOvershoot(quotaTree))
            {
                return true;
            }

            CalculateMinimumRequiredFilling(quotaTree);

            // MRF does not reach the target
            if (!HasOvershootBasedOnMinimumRequiredFilling(quotaTree))
            {
                return false;
            }

            // We are sure enough
            if (CountedInAttributesThatAreNotExceeded(quotaTree))
            {
                return false;
            }

            return true;
        }

        private static bool HasOvershootBasedOnMinimumRequiredFilling(IQuotaLevel quotaTree)
        {
            // A null Target never counts as overshoot. The comparison is strict, so a filling
            // equal to the target gives false.
            return quotaTree.Target != null && quotaTree.MinimumRequiredFilling > quotaTree.Target;
        }

        private static bool TargetOvershoot(IQuotaLevel quotaTree)
        {
            return quotaTree.Target != null && quotaTree.SuccessfulCount > quotaTree.Target;
        }

        private static bool CountedInAttributesThatAreNotExceeded(IQuotaLevel level)
        {
            foreach (IQuotaAttribute attribute in level.AttributesAsInterface)
            {
                int sumOfChildren = CalculateSumOfMrfOfLevelsUnderAttribute(attribute);

                // With a null level.Target, the lifted comparison sumOfChildren <= null is false,
                // so the first condition holds and only the other two checks decide. Returning
                // false means this level is counted, one attribute's children sum above its
                // target, and an inner level is exceeded.
                if (!(sumOfChildren <= level.Target) && IsCountedNode(level) && InnerLevelsExceedTarget(attribute))
                {
                    return false;
                }
            }

            return true;
        }

        private static void CalculateMinimumRequiredFilling(IQuotaLevel quotaTree)
        {
            Action<IQuotaLevel> actionForLevel = node =>
                {
                    // Null target or count is taken as 0. A leaf level keeps the larger of the
                    // two. Example: target 10 and 4 successes, with attribute A whose levels fill
                    // 6 and 7 (sum 13) and attribute B summing to 5, gives max(10, 13) = 13.
                    int maxOvershoot = Math.Max(node.Target ?? 0, node.SuccessfulCount ?? 0);
                    if (!node.AttributesAsInterface.Any())
                    {
                        node.MinimumRequiredFilling = maxOvershoot;
                        return;
                    }

                    // Max() never sees an empty sequence here, because the Any() check above
                    // returns early for levels without attributes.
                    int maxMrfOfChildren = CalculateMaxMrfOfAttributesUnderLevel(node);
                    node.MinimumRequiredFilling = Math.Max(maxOvershoot, maxMrfOfChildren);
                    return;
                };
            TraverseQuotaTree(quotaTree, actionForLevel);
        }

        private static int CalculateMaxMrfOfAttributesUnderLevel(IQuotaLevel levelNode)
        {
            return levelNode.AttributesAsInterface.Select(CalculateSumOfMrfOfLevelsUnderAttribute).Max();
        }

        private static int CalculateSumOfMrfOfLevelsUnderAttribute(IQuotaAttribute attributeNode)
        {
            // An attribute with no levels sums to 0.
            return attributeNode.LevelsAsInterface.Sum(level => level.MinimumRequiredFilling);
        }

        /// <summary>
        /// Post-order traversal: every descendant level is visited before the node itself, so a
        /// parent's filling reads child values that are already computed.
        /// </summary>
        private static void TraverseQuotaTree(IQuotaLevel node, Action<IQuotaLevel> actionForLevel)
        {
            foreach (var childAttribute in node.AttributesAsInterface)
            {
                TraverseQuotaTree(childAttribute, actionForLevel);
            }

            actionForLevel(node);
        }

        private static void TraverseQuotaTree(IQuotaAttribute node, Action<IQuotaLevel> actionForLevel)
        {
            foreach (var childLevel in node.LevelsAsInterface)
            {
                TraverseQuotaTree(childLevel, actionForLevel);
            }
        }

        /// <summary>
        /// Mutually recursive with CountedInAttributesThatAreNotExceeded. Returns true at the first
        /// child level that is counted, has no counted children and is over target. It also returns
        /// true when the child's own attributes hold such a case further down.
        /// </summary>
        private static bool InnerLevelsExceedTarget(IQuotaAttribute node)
        {
            foreach (var childLevel in node.LevelsAsInterface)
            {
                if (IsCountedNode(childLevel)
                    && IsLeafCountedNode(childLevel)
                    && IsQuotaExceeded(childLevel))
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

        private static bool IsQuotaExceeded(IQuotaLevel level)
        {
            return level.Target != null && level.SuccessfulCount > level.Target;
        }

        private static bool IsLeafCountedNode(IQuotaLevel level)
        {
            // All() over an empty sequence is true, so a level without attributes or without child
            // levels counts as a leaf.
            return level.AttributesAsInterface.SelectMany(attribute => attribute.LevelsAsInterface).All(childLevel => !IsCountedNode(childLevel));
        }

        private static bool IsCountedNode(IQuotaLevel level)
        {
            // A null IsQuotaCounted is treated as not counted.
            return level.IsQuotaCounted.GetValueOrDefault();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
