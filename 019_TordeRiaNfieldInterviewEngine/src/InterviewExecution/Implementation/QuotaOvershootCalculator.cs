/*
 * Decides whether a JSON quota tree is overshot. It first writes a minimumRequiredFilling value
 * into every level node, working bottom-up, then compares the root's value with its target. Level
 * nodes carry "attributes" and attribute nodes carry "levels", and the two kinds alternate. The
 * tree passed in is modified in place and keeps these annotations afterwards.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IQuotaOvershootCalculator), Behavior = BindingBehavior.Singleton)]
    internal class QuotaOvershootCalculator : IQuotaOvershootCalculator
    {
        public bool HasOvershoot(JToken quotaTree)
        {
            // Must run first, because the check below reads the value this step writes on the
            // root.
            CalculateMinimumRequiredFilling(quotaTree);
            return HasOvershootBasedOnMinimumRequiredFilling(quotaTree);
        }

        private static bool HasOvershootBasedOnMinimumRequiredFilling(JToken quotaTree)
        {
            var targetNode = quotaTree["target"];
            // A root without a target is never overshot.
            if (targetNode == null)
            {
                return false;
            }

            var target = targetNode.Value<int>();
            var mrf = quotaTree["minimumRequiredFilling"].Value<int>();

            return mrf > target;
        }

        private static void CalculateMinimumRequiredFilling(JToken quotaTree)
        {
            // A leaf level needs max(target, successfulCount), with a missing target read as 0. A
            // parent level also takes the largest, over its attributes, of the summed needs of
            // their child levels. For example, target 10, successfulCount 4 and one attribute
            // whose levels need 6 and 7 gives 13, which is an overshoot.
            Action<JToken> actionForLevel = node =>
                                                {
                                                    var target = node.ValueOrDefault<int>("target");
                                                    // successfulCount is required on every level node.
                                                    var successfulCount = node["successfulCount"].Value<int>();
                                                    var maxTargetCount = Math.Max(target, successfulCount);

                                                    if (IsLeafNode(node))
                                                    {
                                                        node["minimumRequiredFilling"] = maxTargetCount;
                                                        return;
                                                    }

                                                    var maxMrfOfAttributes = CalculateMaxMrfOfAttributesUnderLevel(node);
                                                    node["minimumRequiredFilling"] = Math.Max(maxTargetCount, maxMrfOfAttributes);
                                                };
            // The traversal is post-order, so child levels are annotated before their parent reads
            // them.
            TraverseQuotaTree(quotaTree, null, actionForLevel);
        }

        private static int CalculateMaxMrfOfAttributesUnderLevel(JToken levelNode)
        {
            // This is only reached for non-leaf levels, so the attribute sequence is non-empty; an
            // attribute with no levels sums to 0.
            return levelNode["attributes"].Select(CalculateSumOfMrfOfLevelsUnderAttribute).Max();
        }

        private static int CalculateSumOfMrfOfLevelsUnderAttribute(JToken attributeNode)
        {
            return attributeNode["levels"].Sum(level => level["minimumRequiredFilling"].Value<int>());
        }

        private static void TraverseQuotaTree(JToken node, Action<JToken> actionForAttribute, Action<JToken> actionForLevel)
        {
            // Nodes with neither key are skipped along with anything beneath them.
            if (IsAttributeNode(node))
            {
                foreach (var child in node["levels"])
                {
                    TraverseQuotaTree(child, actionForAttribute, actionForLevel);
                }
                if (actionForAttribute != null)
                {
                    actionForAttribute(node);
                }
            }
            else if (IsLevelNode(node))
            {
                foreach (var child in node["attributes"])
                {
                    TraverseQuotaTree(child, actionForAttribute, actionForLevel);
                }
                if (actionForLevel != null)
                {
                    actionForLevel(node);
                }
            }
        }

        private static bool IsLeafNode(JToken node)
        {
            // A level whose attributes array is empty is a leaf.
            return IsLevelNode(node) && !node["attributes"].Any();
        }

        private static bool IsLevelNode(JToken node)
        {
            return node["attributes"] != null;
        }

        private static bool IsAttributeNode(JToken node)
        {
            return node["levels"] != null;
        }
    }
}
