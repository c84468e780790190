/*
 * Walks quota JSON trees, in which each level holds an attributes array and each attribute holds a
 * levels array, using the property names declared as constants here. ProcessSublevels looks only
 * at the direct attributes of one level and stops early once a sublevel matches.
 * RecursiveTraverseQuotaItems descends depth first through every nested level and calls
 * caller-supplied actions on the attributes and levels that pass their predicates.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using TordeRia;

namespace TordeRia.Nfield.Quota {
  public static class QuotaJson {
    public const string TargetName = "target";
    public const string MaxTargetName = "maxTarget";
    public const string GrossTargetName = "grossTarget";
    public const string LevelsName = "levels";
    public const string AttributesName = "attributes";
    public const string AttributeNameName = "name";
    public const string AttributeVariableName = "odinVariable";
    public const string LevelIdName = "id";
    public const string LevelNameName = "name";
    /// <summary>
    /// A level with this id gets the level action before its attributes are visited, since the root
    /// is not reached through any attribute's levels.
    /// </summary>
    public const string RootLevelId = "RootLevelId";
    public const string RootLevelName = "Target";
    public const string TotalName = "total";
    public const string AssignedName = "assigned";
    public const string SuccessfulCountName = "successfulCount";
    public const string UnsuccessfulCountName = "unsuccessfulCount";
    public const string DroppedOutCountName = "droppedOutCount";
    public const string QuotaCountedName = "quotaCounted";
    public const string IsSelectionOptional = "isSelectionOptional";
    public const string IsPreselected = "isPreselected";

    /// <summary>
    ///  level
    ///   attributes
    ///    levels
    /// </summary>
    public static bool ProcessSublevels(JToken jsonLevel, Action<JToken> attributeAction, Func<JToken, bool> levelPredicate, Action afterLevelsAction) {
      Ensure.ArgumentNotNull(jsonLevel, "jsonLevel");
      Ensure.ArgumentNotNull(attributeAction, "attributeAction");
      Ensure.ArgumentNotNull(levelPredicate, "levelPredicate");
      Ensure.ArgumentNotNull(afterLevelsAction, "afterLevelsAction");

      // The indexer yields null when the level has no attributes property, and the method then
      // returns false.
      var jsonAttributes = jsonLevel[AttributesName];
      if (jsonAttributes != null) {
        foreach (var attribute in jsonAttributes) {
          attributeAction(attribute);

          var nextJSonLevels = attribute[LevelsName];
          if (nextJSonLevels != null) {
            // Any stops at the first matching level, and returning true here skips
            // afterLevelsAction for this attribute and leaves later attributes unvisited.
            if (nextJSonLevels.Any(levelPredicate)) {
              return true;
            }
          }
          // Runs once for each attribute whose levels are missing or all fail the predicate, so
          // three such attributes run it three times.
          afterLevelsAction();
        }
      }
      return false;
    }

    /// <summary>
    /// recursive depth first search for attributes and levels
    /// </summary>
    public static void RecursiveTraverseQuotaItems(JToken jsonLevel, Func<JToken, bool> attributePredicateForAction, Action<JToken> attributeAction, Func<JToken, bool> levelPredicateForAction, Action<JToken> levelAction, bool stopFurtherProcessingIfPredicateIsFalse) {
      Ensure.ArgumentNotNull(jsonLevel, "jsonLevel");
      Ensure.ArgumentNotNull(attributePredicateForAction, "attributePredicateForAction");
      Ensure.ArgumentNotNull(attributeAction, "attributeAction");
      Ensure.ArgumentNotNull(levelPredicateForAction, "levelPredicateForAction");
      Ensure.ArgumentNotNull(levelAction, "levelAction");

      // Nested levels get their action from the loop in the calling frame before recursion, so
      // only the root needs this check.
      if ((string)jsonLevel[LevelIdName] == RootLevelId) {
        if (levelPredicateForAction(jsonLevel)) {
          levelAction(jsonLevel);
        }
      }
      var jsonAttributes = jsonLevel[AttributesName];
      if (jsonAttributes != null) {
        // In this mode an attribute or level that fails its predicate cuts off its whole subtree.
        // Otherwise the predicates only gate the actions and every branch is still visited.
        if (stopFurtherProcessingIfPredicateIsFalse) {
          foreach (var attribute in jsonAttributes.Where(attributePredicateForAction)) {
            attributeAction(attribute);

            var nextJSonLevels = attribute[LevelsName];
            if (nextJSonLevels != null) {
              foreach (var levelItem in nextJSonLevels.Where(levelPredicateForAction)) {
                levelAction(levelItem);
                // Passing true keeps the pruning mode at every depth.
                RecursiveTraverseQuotaItems(levelItem, attributePredicateForAction, attributeAction, levelPredicateForAction, levelAction, true);
              }
            }
          }
        } else {
          foreach (var attribute in jsonAttributes) {
            if (attributePredicateForAction(attribute)) {
              attributeAction(attribute);
            }

            var nextJSonLevels = attribute[LevelsName];
            if (nextJSonLevels != null) {
              foreach (var levelItem in nextJSonLevels) {
                if (levelPredicateForAction(levelItem)) {
                  levelAction(levelItem);
                }
                RecursiveTraverseQuotaItems(levelItem, attributePredicateForAction, attributeAction, levelPredicateForAction, levelAction, false);
              }
            }
          }
        }
      }
    }
  }
}
