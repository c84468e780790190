/*
 * Walks Capi quota JSON, in which a level holds an attributes array and each attribute holds a
 * levels array of child levels, so the two alternate down the tree. ProcessSublevels scans a
 * single level's attributes for one that leads to an accepted child level.
 * RecursiveTraverseQuotaItems walks the whole tree and applies caller-supplied actions to the
 * attributes and levels its predicates select. Neither method keeps state; the delegates carry
 * whatever the caller accumulates.
 */
namespace TordeRia.Nfield
{
    using System;
    using System.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Class that represents parts of Capi quota json, all names shall match Capi quota json schema names.
    /// </summary>
    public static class CapiQuotaJson
    {
        /// <summary>
        /// Schema property names and fixed root values; the two traversals here read only
        /// attributes, levels and id, and compare id against RootLevelId.
        /// </summary>
        public const string TargetName = "target";
        public const string GrossTargetName = "grossTarget";
        public const string LevelsName = "levels";
        public const string AttributesName = "attributes";
        public const string AttributeVariableName = "odinVariable";
        public const string LevelIdName = "id";
        public const string LevelNameName = "name";
        public const string RootLevelId = "RootLevelId";
        public const string RootLevelName = "Target";
        public const string TotalName = "total";
        public const string AssignedName = "assigned";
        public const string SuccessfulCountName = "successfulCount";
        public const string UnsuccessfulCountName = "unsuccessfulCount";
        public const string DroppedOutCountName = "droppedOutCount";

        /// <summary>
        /// Runs attributeAction on each attribute in order and returns true at the first attribute
        /// whose levels contain a level accepted by levelPredicate; every attribute passed over
        /// also gets afterLevelsAction. Example: attributes A (no levels) then B (levels [x], x
        /// accepted) yield attributeAction(A), afterLevelsAction(), attributeAction(B), then true.
        /// </summary>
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

            // The indexer yields null when the level object lacks the property, so a level without
            // attributes returns false.
            var jsonAttributes = jsonLevel[AttributesName];

            if (jsonAttributes != null)
            {
                foreach (var jsonAttribute in jsonAttributes)
                {
                    attributeAction(jsonAttribute);

                    var jsonSublevels = jsonAttribute[LevelsName];

                    // if sublevels to process, stop iteration and process 
                    if (jsonSublevels != null && jsonSublevels.Any(levelPredicate))
                    {
                        // Leaves this attribute's afterLevelsAction uncalled and any later
                        // attributes unvisited.
                        return true;
                    }

                    afterLevelsAction();
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first: an attribute is acted on before its child levels, and each child level
        /// before its own subtree. With stopFurtherProcessingIfPredicateIsFalse true, a node
        /// failing its predicate is skipped together with everything beneath it. With false, every
        /// node is visited and the predicates only pick which nodes get the action. Each recursive
        /// call keeps the same mode.
        /// </summary>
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

            // Child levels reach levelAction from their parent attribute's loop, but the top level
            // has no parent, so it is recognised by its fixed id and handled here.
            if ((string)jsonLevel[LevelIdName] == RootLevelId && levelPredicateForAction(jsonLevel))
            {
                levelAction(jsonLevel);
            }

            var jsonAttributes = jsonLevel[AttributesName];

            if (jsonAttributes != null)
            {
                if (stopFurtherProcessingIfPredicateIsFalse)
                {
                    // Example: attribute A fails its predicate and its child level holds attribute
                    // B, which passes; in this branch B is never reached, whereas the else branch
                    // still acts on B.
                    foreach (var jsonAttribute in jsonAttributes.Where(attributePredicateForAction))
                    {
                        attributeAction(jsonAttribute);

                        var jsonSublevels = jsonAttribute[LevelsName];

                        if (jsonSublevels != null)
                        {
                            foreach (var sublevel in jsonSublevels.Where(levelPredicateForAction))
                            {
                                levelAction(sublevel);
                                RecursiveTraverseQuotaItems(
                                  sublevel,
                                  attributePredicateForAction,
                                  attributeAction,
                                  levelPredicateForAction,
                                  levelAction,
                                  true);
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
                            foreach (var sublevel in jsonSublevels)
                            {
                                if (levelPredicateForAction(sublevel))
                                {
                                    levelAction(sublevel);
                                }

                                RecursiveTraverseQuotaItems(
                                  sublevel,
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
    }
}
