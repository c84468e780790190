/*
 * Reads and walks quota trees held as Json.NET tokens, built from level objects that carry "id"
 * and "name" and an "attributes" array. Each attribute in that array holds a "levels" array of
 * child levels. Every method recurses through this alternating level/attribute structure, using
 * the key constants above. The methods find a level by id, test whether a selected id sits
 * directly under a level, build a comma-joined name path by climbing Parent links, and walk the
 * tree with predicates and callbacks. Nothing is shared between calls; all work is done on the
 * tokens passed in.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Utilities for quota.
    /// </summary>
    internal static class QuotaUtils
    {
        #region Constants

        /// <summary>
        /// Name of the target property.
        /// </summary>
        public const string TargetName = "target";

        /// <summary>
        /// Name of the gross target property.
        /// </summary>
        public const string GrossTargetName = "grossTarget";

        /// <summary>
        /// Name of the levels property.
        /// </summary>
        public const string LevelsName = "levels";

        /// <summary>
        /// Name of the attributes property.
        /// </summary>
        public const string AttributesName = "attributes";

        /// <summary>
        /// Name of the attribute variable property.
        /// </summary>
        public const string AttributeVariableName = "odinVariable";

        /// <summary>
        /// Name of the level id property.
        /// </summary>
        public const string LevelIdName = "id";

        /// <summary>
        /// Name of the level name property.
        /// </summary>
        public const string LevelNameName = "name";

        /// <summary>
        /// The root level ID.
        /// </summary>
        public const string RootLevelId = "RootLevelId";

        /// <summary>
        /// Default root level name.
        /// </summary>
        public const string RootLevelName = "Target";

        /// <summary>
        /// Name of the total counter property.
        /// </summary>
        public const string TotalName = "total";

        /// <summary>
        /// Name of the assigned counter property.
        /// </summary>
        public const string AssignedName = "assigned";

        /// <summary>
        /// Name of the successful count counter property.
        /// </summary>
        public const string SuccessfulCountName = "successfulCount";

        /// <summary>
        /// Name of the unsuccessful count counter property.
        /// </summary>
        public const string UnsuccessfulCountName = "unsuccessfulCount"; 
        #endregion

        #region Core Methods
        /// <summary>
        /// Visits each attribute of jsonLevel in order, calling attributeAction on it and then
        /// testing its levels with levelPredicate. The first attribute with a level that satisfies
        /// the predicate makes the method return true at once. Attributes after it are not visited.
        /// A level with no attributes, or none that match, gives false.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "I don't know. Why don't we just delete it?")]
        private static bool ProcessSublevels(JToken jsonLevel, Action<JToken> attributeAction, Func<JToken, bool> levelPredicate, Action afterLevelsAction)
        {
            TordeRia.Ensure.ArgumentNotNull(jsonLevel, "jsonLevel");
            TordeRia.Ensure.ArgumentNotNull(attributeAction, "attributeAction");
            TordeRia.Ensure.ArgumentNotNull(levelPredicate, "levelPredicate");
            TordeRia.Ensure.ArgumentNotNull(afterLevelsAction, "afterLevelsAction");

             var attributes = jsonLevel[AttributesName];
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    attributeAction(attribute);

                    var attributeLevels = attribute[LevelsName];
                    // Any stops at the first level that satisfies the predicate. If the predicate
                    // itself recurses, a match deep in the tree ends the whole walk.
                    if (attributeLevels != null && attributeLevels.Any(levelPredicate))
                    {
                        return true;
                    }

                    // This runs only for attributes whose levels gave no match, so it never runs
                    // for the attribute that ends the walk.
                    afterLevelsAction();
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first, parent before children, returning the first level whose id matches or null
        /// if none does. Ids are compared by their string forms, so an integer 7 and a string "7"
        /// match.
        /// </summary>
        public static JToken FindLevel(JToken jsonLevel, JToken levelId)
        {
            // A level with no id is never matched itself, but its sublevels are still searched.
            if (jsonLevel[LevelIdName] != null 
                && jsonLevel[LevelIdName].ToString() == levelId.ToString())
            {
                return jsonLevel;
            }

            var attributes = jsonLevel[AttributesName];
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    foreach (var level in attribute[LevelsName])
                    {
                        var result = FindLevel(level, levelId);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks only one step down: the direct child levels of currentLevel's attributes, not
        /// currentLevel itself and not deeper levels. Example: with selectedLevels ["b"] and a tree
        /// a → attribute → b → attribute → c, calling it on a gives true. With ["c"] it gives
        /// false, because c is a grandchild.
        /// </summary>
        public static bool IsAnyOneSelectedUnderLevel(JArray selectedLevels, JToken currentLevel)
        {
                var attributes = currentLevel[AttributesName];
            if (attributes != null)
            {
                 foreach (var attribute in attributes)
                {
                    foreach (var level in attribute[LevelsName])
                    {
                        foreach (var selectedlevel in selectedLevels)
                        {
                            if (selectedlevel.ToString() == level[LevelIdName].ToString())
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Example: for a level named "Male" inside an attribute object named "Gender" under the
        /// root, the walk builds "Gender,Male,". The trailing comma is then trimmed, giving
        /// "Gender,Male".
        /// </summary>
        public static string GetFullPathToNode(JToken currentNode)
        {
            return GetFullPathToNode(currentNode, string.Empty).TrimEnd(',');
        }

        /// <summary>
        /// Climbs Parent links to the top, prepending the "name" of each object that has a parent.
        /// Arrays and properties add nothing, and the root object is skipped because its parent is
        /// null. Attribute objects count as well as levels, and an object without a name adds an
        /// empty segment.
        /// </summary>
        private static string GetFullPathToNode(JToken currentNode, string pathSoFar)
        {
            if (currentNode.Type == JTokenType.Object && currentNode.Parent != null)
            {
                pathSoFar = currentNode[LevelNameName] + "," + pathSoFar;
            }

            if (currentNode.Parent != null)
            {
                return GetFullPathToNode(currentNode.Parent, pathSoFar);
            }

            return pathSoFar;
        }

        /// <summary>
        /// Walks the tree below jsonLevel, calling attributeAction on attributes and levelAction on
        /// levels that pass their predicates. Each level is handled before its own subtree. The
        /// flag chooses whether a failed predicate only skips the callback or also prunes
        /// everything beneath that node.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "I don't know. Why don't we just delete it?")]
        private static void TraverseQuotaItems(JToken jsonLevel, Func<JToken, bool> attributePredicateForAction, Action<JToken> attributeAction, Func<JToken, bool> levelPredicateForAction, Action<JToken> levelAction, bool stopFurtherProcessingIfPredicateIsFalse)
        {
            TordeRia.Ensure.ArgumentNotNull(jsonLevel, "jsonLevel");
            TordeRia.Ensure.ArgumentNotNull(attributePredicateForAction, "attributePredicateForAction");
            TordeRia.Ensure.ArgumentNotNull(attributeAction, "attributeAction");
            TordeRia.Ensure.ArgumentNotNull(levelPredicateForAction, "levelPredicateForAction");
            TordeRia.Ensure.ArgumentNotNull(levelAction, "levelAction");

            // The loops below act only on child levels, so the root level's action can come only
            // from here. The string cast yields null when the id is missing, so such a level is
            // not treated as the root.
            if ((string)jsonLevel[LevelIdName] == RootLevelId && levelPredicateForAction(jsonLevel))
            {
                levelAction(jsonLevel);
            }

            var attributes = jsonLevel[AttributesName];
            if (attributes != null)
            {
                // Pruning mode: an attribute or level that fails its predicate is skipped along
                // with its whole subtree.
                if (stopFurtherProcessingIfPredicateIsFalse)
                {
                    foreach (var attribute in attributes.Where(attributePredicateForAction))
                    {
                        attributeAction(attribute);

                        var attributeLevels = attribute[LevelsName];
                        if (attributeLevels != null)
                        {
                            foreach (var level in attributeLevels.Where(levelPredicateForAction))
                            {
                                levelAction(level);
                                TraverseQuotaItems(level, attributePredicateForAction, attributeAction, levelPredicateForAction, levelAction, true);
                            }
                        }    
                    }
                }
                else
                {
                    // Full mode: the predicates only decide whether a callback runs, and every
                    // attribute and level is still visited.
                    foreach (var attribute in attributes)
                    {
                        if (attributePredicateForAction(attribute))
                        {
                            attributeAction(attribute);
                        }

                        var attributeLevels = attribute[LevelsName];
                        if (attributeLevels != null)
                        {
                            foreach (var level in attributeLevels)
                            {
                                if (levelPredicateForAction(level))
                                {
                                    levelAction(level);
                                }

                                // The recursion follows levelAction, so a parent level is always
                                // handled before its children.
                                TraverseQuotaItems(level, attributePredicateForAction, attributeAction, levelPredicateForAction, levelAction, false);
                            }
                        }
                    }
                }
            }
        } 
        #endregion
    }
}
