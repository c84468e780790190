/*
 * Helpers over a quota tree held as JSON, where each level object has an id, a name and an
 * attributes array, and each attribute has a levels array of child levels. The JSON walks follow
 * this nesting recursively. FindLevel searches the whole tree by id, IsAnyOneSelectedUnderLevel
 * checks only the direct children of one level, and GetFullPathToNode climbs the parent tokens to
 * build a comma-separated name path. PreSelectQuota walks the typed QuotaLevel model the same way
 * and marks the levels that the address sample data selects. The members share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.Nfield.Quota;
using QuotaLevel = Nfield.Capi.Client.Core.ClientData.QuotaLevel;

namespace Nfield.Capi.Client.Core.Utilities
{
    internal static class QuotaUtils
    {
        public const string TargetName = "target";
        public const string GrossTargetName = "grossTarget";
        public const string LevelsName = "levels";
        public const string AttributesName = "attributes";
        public const string AttributeVariableName = "odinVariable";
        public const string LevelIdName = "id";
        public const string LevelNameName = "name";
        /// <summary>
        /// Id of the top level. It is compared ordinally, so a top level with any other id or
        /// casing is treated as an ordinary level by TraverseQuotaItems and PreSelectQuota.
        /// </summary>
        public const string RootLevelId = "RootLevelId";
        public const string RootLevelName = "Target";
        public const string TotalName = "total";
        public const string AssignedName = "assigned";
        public const string SuccessfulCountName = "successfulCount";
        public const string UnsuccessfulCountName = "unsuccessfulCount";

        /// <summary>
        /// Runs attributeAction on each attribute in turn, then tests that attribute's sublevels
        /// with levelPredicate. The first sublevel that passes ends the call with true.
        /// afterLevelsAction is then skipped for that attribute, and later attributes are never
        /// visited. Without attributes, or without a passing sublevel, the result is false, and
        /// afterLevelsAction has run once per attribute.
        /// </summary>
        private static bool ProcessSublevels(
            JToken jsonLevel,
            Action<JToken> attributeAction,
            Func<JToken, bool> levelPredicate,
            Action afterLevelsAction)
        {
            Ensure.ArgumentNotNull(jsonLevel, nameof(jsonLevel));
            Ensure.ArgumentNotNull(attributeAction, nameof(attributeAction));
            Ensure.ArgumentNotNull(levelPredicate, nameof(levelPredicate));
            Ensure.ArgumentNotNull(afterLevelsAction, nameof(afterLevelsAction));

            var jsonAttributes = jsonLevel[AttributesName];
            if (jsonAttributes != null)
            {
                foreach (var jsonAttribute in jsonAttributes)
                {
                    attributeAction(jsonAttribute);

                    var jsonSublevels = jsonAttribute[LevelsName];
                    if (jsonSublevels != null && jsonSublevels.Any(levelPredicate))
                    {
                        return true;
                    }

                    afterLevelsAction();
                }
            }

            return false;
        }

        /// <summary>
        /// Pre-order, depth-first search: the level itself is checked before its attributes, and
        /// the first match in document order is returned, or null if there is none. Ids are
        /// compared by their text, so a numeric id 5 matches "5". levelId and the levels array of
        /// every attribute that is reached are dereferenced without a check.
        /// </summary>
        public static JToken FindLevel(JToken jsonLevel, JToken levelId)
        {
            if (jsonLevel[LevelIdName] != null && jsonLevel[LevelIdName].ToString() == levelId.ToString())
            {
                return jsonLevel;
            }

            var jsonAttributes = jsonLevel[AttributesName];
            if (jsonAttributes != null)
            {
                foreach (var jsonAttribute in jsonAttributes)
                {
                    foreach (var jsonSublevel in jsonAttribute[LevelsName])
                    {
                        var temp = FindLevel(jsonSublevel, levelId);
                        if (temp != null)
                        {
                            return temp;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks one step down only. For a level with id "a2" that lies two steps below
        /// currentLevel, selectedLevels ["a2"] gives false; it gives true only when a direct child
        /// under some attribute has that id.
        /// </summary>
        public static bool IsAnyOneSelectedUnderLevel(
            JArray selectedLevels,
            JToken currentLevel)
        {
            var currentLevelAttributes = currentLevel[AttributesName];
            if (currentLevelAttributes != null)
            {
                foreach (var jsonAttribute in currentLevelAttributes)
                {
                    foreach (var currentLevelLevel in jsonAttribute[LevelsName])
                    {
                        foreach (var selectedLevel in selectedLevels)
                        {
                            if (selectedLevel.ToString() == currentLevelLevel[LevelIdName].ToString())
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A level named Male, under an attribute named Gender, under the top object, gives
        /// "Gender,Male". The recursion leaves a trailing comma, which is trimmed here.
        /// </summary>
        public static string GetFullPathToNode(JToken currentNode)
        {
            return GetFullPathToNode(currentNode, string.Empty).TrimEnd(',');
        }

        /// <summary>
        /// Climbs Parent links and prepends the name of each object that has a parent. Arrays and
        /// properties add nothing, and the parentless top object is left out. An object without a
        /// name still adds an empty segment.
        /// </summary>
        private static string GetFullPathToNode(JToken currentNode, string pathSoFar)
        {
            if (currentNode.Type == JTokenType.Object && currentNode.Parent != null)
                pathSoFar = currentNode[LevelNameName] + "," + pathSoFar;

            if (currentNode.Parent != null)
                return GetFullPathToNode(currentNode.Parent, pathSoFar);

            return pathSoFar;
        }

        /// <summary>
        /// The starting level gets levelAction only if its id is RootLevelId, and every other level
        /// is acted on before its own attributes. With stopFurtherProcessingIfPredicateIsFalse set,
        /// an attribute or level that fails its predicate is skipped together with everything
        /// beneath it. Otherwise the predicates only gate the actions, and the whole tree is still
        /// walked. Each recursive call receives the same mode.
        /// </summary>
        private static void TraverseQuotaItems(
            JToken jsonLevel,
            Func<JToken, bool> attributePredicateForAction,
            Action<JToken> attributeAction,
            Func<JToken, bool> levelPredicateForAction,
            Action<JToken> levelAction,
            bool stopFurtherProcessingIfPredicateIsFalse)
        {
            Ensure.ArgumentNotNull(jsonLevel, nameof(jsonLevel));
            Ensure.ArgumentNotNull(attributePredicateForAction, nameof(attributePredicateForAction));
            Ensure.ArgumentNotNull(attributeAction, nameof(attributeAction));
            Ensure.ArgumentNotNull(levelPredicateForAction, nameof(levelPredicateForAction));
            Ensure.ArgumentNotNull(levelAction, nameof(levelAction));

            if (((string) jsonLevel[LevelIdName]) == RootLevelId && levelPredicateForAction(jsonLevel))
                levelAction(jsonLevel);

            var jsonAttributes = jsonLevel[AttributesName];
            if (jsonAttributes != null)
            {
                if (stopFurtherProcessingIfPredicateIsFalse)
                {
                    foreach (JToken jsonAttribute1 in jsonAttributes.Where(attributePredicateForAction))
                    {
                        JToken jsonAttribute = jsonAttribute1;
                        attributeAction(jsonAttribute);

                        {
                            JToken jsonSublevels = jsonAttribute[LevelsName];

                            if (jsonSublevels != null)
                            {
                                foreach (JToken jsonSublevel1 in jsonSublevels.Where(levelPredicateForAction))
                                {
                                    JToken jsonSublevel = jsonSublevel1;
                                    levelAction(jsonSublevel);
                                    TraverseQuotaItems(
                                        jsonSublevel,
                                        attributePredicateForAction,
                                        attributeAction,
                                        levelPredicateForAction,
                                        levelAction,
                                        true);
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var jsonAttribute in jsonAttributes)
                    {
                        if (attributePredicateForAction(jsonAttribute))
                        {
                            attributeAction(jsonAttribute);
                        }

                        var jsonSublevels = jsonAttribute[LevelsName];
                        if (jsonSublevels != null)
                        {
                            foreach (var jsonSublevel in jsonSublevels)
                            {
                                if (levelPredicateForAction(jsonSublevel))
                                {
                                    levelAction(jsonSublevel);
                                }
                                TraverseQuotaItems(
                                    jsonSublevel,
                                    attributePredicateForAction,
                                    attributeAction,
                                    levelPredicateForAction,
                                    levelAction,
                                    false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each attribute, the first sample datum whose Name equals the attribute Name
        /// (ignoring case) picks the first level whose Name equals the datum's Value. That level is
        /// marked and searched further. For example, sample Region=north marks level North under
        /// attribute region.
        /// </summary>
        public static void PreSelectQuota(QuotaLevel quotaLevel, IReadOnlyCollection<AddressSampleData> addressSampleData)
        {
            var isPreselected = false;
            foreach (var quotaAttribute in quotaLevel.Attributes)
            {
                var sampleData = GetMatchingSampleData(quotaAttribute.Name, addressSampleData);
                if (sampleData != null)
                {
                    var newLevel = quotaAttribute.Levels.FirstOrDefault(l => l.Name.Equals(sampleData.Value, StringComparison.OrdinalIgnoreCase));
                    if (newLevel != null)
                    {
                        newLevel.IsPreselected = true;
                        isPreselected = true;
                        PreSelectQuota(newLevel, addressSampleData);
                    }
                }
            }
            // Nested levels were already marked by their parent's loop. The top level is marked
            // only when one of its own attributes matched.
            if (quotaLevel.Id.Equals(RootLevelId, StringComparison.Ordinal) & isPreselected)
            {
                quotaLevel.IsPreselected = true;
            }
        }

        /// <summary>
        /// When several data share a name, the first in the collection wins.
        /// </summary>
        private static AddressSampleData GetMatchingSampleData(string name, IEnumerable<AddressSampleData> sampleDataList)
        {
            return sampleDataList.FirstOrDefault(sd => sd.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
