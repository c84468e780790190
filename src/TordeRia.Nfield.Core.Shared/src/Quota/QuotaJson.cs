/*
 * Helpers for walking a quota tree held as raw JSON tokens, plus the property names that tree
 * uses. The tree alternates two kinds of node: a level may hold an "attributes" array, and each
 * attribute may hold a "levels" array of child levels. ProcessSublevels looks one step down for a
 * matching level. RecursiveTraverseQuotaItems walks the whole tree and runs callbacks on the
 * attributes and levels that pass their predicates.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TordeRia.Nfield.Quota
{
    public static class QuotaJson
    {
        /// <summary>
        /// These JSON property names must match the JsonProperty names on QuotaLevel and
        /// QuotaAttribute, such as "attributes", "levels", "id" and "target".
        /// </summary>
        public const string TargetName = "target";
        public const string GrossTargetName = "grossTarget";
        public const string LevelsName = "levels";
        public const string AttributesName = "attributes";
        public const string AttributeVariableName = "odinVariable";
        public const string LevelIdName = "id";
        public const string LevelNameName = "name";
        /// <summary>
        /// These two are values, not property names: they are the id and name that QuotaLevel(true)
        /// gives the root level.
        /// </summary>
        public const string RootLevelId = "RootLevelId";
        public const string RootLevelName = "Target";
        public const string TotalName = "total";
        public const string AssignedName = "assigned";
        public const string SuccessfulCountName = "successfulCount";
        public const string UnsuccessfulCountName = "unsuccessfulCount";
        public const string DroppedOutCountName = "droppedOutCount";
        public const string QuotaCountedName = "quotaCounted";

        // returns true, if 
        // - one of the attributes has sublevels
        // - and at least one of the sublevels matches the predicate
        // if not, it calls the action afterLevelsAction
        public static bool ProcessSublevels(
                            JToken jsonLevel,
                            Action<JToken> attributeAction,
                            Func<JToken, bool> levelPredicate,
                            Action afterLevelsAction)
        {
            Ensure.ArgumentNotNull(jsonLevel, "jsonLevel");
            Ensure.ArgumentNotNull(attributeAction, "attributeAction");
            Ensure.ArgumentNotNull(levelPredicate, "levelPredicate");
            Ensure.ArgumentNotNull(afterLevelsAction, "afterLevelsAction");

            // The indexer yields null when the property is absent. In that case no callback runs
            // and the method returns false.
            var attributes = jsonLevel[AttributesName];
            if (attributes != null)
            {
                // Attributes are visited in order, with attributeAction called first. Take three
                // attributes where only the second has a matching level: the calls are
                // attributeAction, afterLevelsAction, attributeAction, and then true is returned.
                // The third attribute is never visited.
                foreach (var attribute in attributes)
                {
                    attributeAction(attribute);
                    var levels = attribute[LevelsName];
                    // Any stops at the first level that passes the predicate. A missing levels
                    // property counts as no match.
                    if (levels != null && levels.Any(levelPredicate))
                    {
                        return true;
                    }
                    afterLevelsAction();
                }
            }
            return false;
        }

        public static void RecursiveTraverseQuotaItems(
                            JToken jsonLevel,
                            Func<JToken, bool> attributePredicateForAction,
                            Action<JToken> attributeAction,
                            Func<JToken, bool> levelPredicateForAction,
                            Action<JToken> levelAction,
                            bool stopFurtherProcessingIfPredicateIsFalse)
        {
            Ensure.ArgumentNotNull(jsonLevel, "jsonLevel");
            Ensure.ArgumentNotNull(attributePredicateForAction, "attributePredicateForAction");
            Ensure.ArgumentNotNull(attributeAction, "attributeAction");
            Ensure.ArgumentNotNull(levelPredicateForAction, "levelPredicateForAction");
            Ensure.ArgumentNotNull(levelAction, "levelAction");

            // The root has no parent attribute, so it is the only level acted on here, found by
            // its id. Every other level is acted on in its parent's loop. A walk that starts below
            // the root does not act on its starting level. Even in pruning mode, a root that fails
            // the level predicate still has its attributes walked, because this check only gates
            // levelAction.
            if ((string)jsonLevel[LevelIdName] == RootLevelId && levelPredicateForAction(jsonLevel))
            {
                levelAction(jsonLevel);
            }

            var attributes = jsonLevel[AttributesName];
            if (attributes != null)
            {
                // With the flag set, an attribute or level that fails its predicate is skipped
                // together with everything below it. If a level fails, none of its descendants are
                // visited. The recursion passes true again, so this pruning applies at every
                // depth.
                if (stopFurtherProcessingIfPredicateIsFalse)
                {
                    foreach (var attribute in attributes.Where(attributePredicateForAction))
                    {
                        attributeAction(attribute);
                        var levels = attribute[LevelsName];
                        if (levels != null)
                        {
                            foreach (var level in levels.Where(levelPredicateForAction))
                            {
                                levelAction(level);
                                // Each level is acted on before its own attributes are visited, so
                                // parents are always processed before their children. Recursion
                                // depth equals tree depth.
                                RecursiveTraverseQuotaItems(level, attributePredicateForAction,
                                    attributeAction, levelPredicateForAction, levelAction, true);
                            }
                        }
                    }
                }
                else
                {
                    // With the flag clear, the predicates only decide whether a callback runs.
                    // Every attribute and level is visited, and the walk also descends into levels
                    // that fail.
                    foreach (var attribute in attributes)
                    {
                        if (attributePredicateForAction(attribute))
                        {
                            attributeAction(attribute);
                        }
                        var levels = attribute[LevelsName];
                        if (levels != null)
                        {
                            foreach (var level in levels)
                            {
                                if (levelPredicateForAction(level))
                                {
                                    levelAction(level);
                                }
                                RecursiveTraverseQuotaItems(level, attributePredicateForAction,
                                    attributeAction, levelPredicateForAction, levelAction, false);
                            }
                        }
                    }
                }
            }
        }
    }
}
