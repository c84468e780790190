/*
 * Maps between a quota tree held as JSON and survey variables. In the tree, levels carry an id and
 * a name, attributes carry an odinVariable and a list of levels, and levels nest further
 * attributes. ExtractVariables turns selected level ids into (odinVariable, level name) pairs by
 * finding each level and the attribute directly above it. DetermineValidSelectedLevels goes the
 * other way: it merges an initial selection with levels matched by variable values, prunes a copy
 * of the tree so each kept attribute has exactly one selected level, and returns the surviving ids
 * as a compact JSON array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Quota;

namespace Nfield.Capi.Client.Core.Utilities
{
	[Binding(typeof(IInterviewQuotaProcessor), Behavior = BindingBehavior.Prototype)]
	public class InterviewQuotaProcessor : IInterviewQuotaProcessor
	{
		/// <summary>
		/// Ids that are not found add nothing, and neither does a level with no parent attribute
		/// (the root), no odinVariable or no name. Each matching id adds one pair, so a repeated id
		/// gives a repeated pair. Example: id "L2" named "Female" under an attribute with
		/// odinVariable "gender" yields ("gender", "Female").
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> ExtractVariables( JToken quota, JArray selectedLevels)
		{
			Ensure.ArgumentNotNull(quota, "quota");
			Ensure.ArgumentNotNull(selectedLevels, "initialSelection");

			var quotaVariables = new List<KeyValuePair<string, string>>();
		    
		    foreach (JToken level in selectedLevels )
		    {
		        // Each entry is cast to string, so entries must be string-convertible JSON values.
		        var desiredLevelId = (string)level;

                KeyValuePair<JToken, JToken> extractLevelAndItsParent;
		        // The search starts at the quota root with a null parent, so a match on the root
		        // itself reports no attribute.
		        if (ExtractLevelAndItsParent(quota, null, desiredLevelId, out extractLevelAndItsParent))
		        {
		            AddQuotaVariable(extractLevelAndItsParent, quotaVariables);
		        }
		    }
		    return quotaVariables;
		}

		public string DetermineValidSelectedLevels(JToken quota, JArray initialSelection, IEnumerable<KeyValuePair<string, string>> variables)
		{
			Ensure.ArgumentNotNull(quota, "quota");
			Ensure.ArgumentNotNull(initialSelection, "initialSelection");
			Ensure.ArgumentNotNull(variables, "variables");
		
			// Variables override the initial selection for levels under their attributes, and
			// RootLevelId is appended when absent.
			var selectedLevels = FindAllSelectedLevels(quota, initialSelection, variables)
				.Select(l => (string)l)
				.ToList();
		
			// Pruning overwrites entries with JSON nulls, so it runs on a clone and leaves the
			// caller's quota as it was.
			var prunedQuota = quota.DeepClone();
		
			// check if at least RootLevelId is there
			if (!selectedLevels.Contains("RootLevelId"))
			{
				return null;
			}
		
			PruneInvalidQuotaSelection(prunedQuota, selectedLevels);
			var validLevels = new JArray();
		    
			// The lambdas skip attributes and levels nulled by pruning and add the id of each
			// remaining level to validLevels.
			QuotaJson.RecursiveTraverseQuotaItems(prunedQuota,
				attribute => attribute.Type != JTokenType.Null,
				attribute => { },
				level => level.Type != JTokenType.Null,
				level => validLevels.Add(level["id"]),
				true);
		    return validLevels.ToString(Formatting.None);
		}
		
		/// <summary>
		/// Depth-first search: it checks the current level's id, then every level of every
		/// attribute in order, and returns the first match with the attribute directly containing
		/// it. On a miss, result stays default (both null) and false is returned.
		/// </summary>
		private static bool ExtractLevelAndItsParent (JToken currentLevel, JToken currentParentAttribute, string desiredLevelId, out KeyValuePair<JToken, JToken> result)
		{
		    result = default(KeyValuePair<JToken, JToken>);

		    if ((string) currentLevel["id"] == desiredLevelId)
		    {
			    result = new KeyValuePair<JToken, JToken>(currentLevel, currentParentAttribute);
                return true;
		    }

		    JToken currentAttribute = currentLevel["attributes"];
		    if (currentAttribute != null)
		    {
		        foreach (JToken attribute in currentAttribute)
		        {
		            foreach (JToken levels in attribute["levels"])
		            {
		                if (ExtractLevelAndItsParent(levels, attribute, desiredLevelId, out result))
		                {
		                    return true;
		                }
		            }
		        }
		    }
		    return false;
		}
		
		private static void AddQuotaVariable (KeyValuePair<JToken, JToken> result, ICollection<KeyValuePair<string, string>> quotaVariables)
		{
		    JToken levelWithOdinValues = result.Key;
		    JToken firstAttributeWithOdinVariableContainingTheLevel = result.Value;

		    var variableValue = (string)levelWithOdinValues["name"];
		    // A null parent means the level is the quota root, which has no variable to set.
		    if (firstAttributeWithOdinVariableContainingTheLevel == null)
		    {
		        return;
		    }
		    
		    var variableName = (string)firstAttributeWithOdinVariableContainingTheLevel["odinVariable"];
		    if (string.IsNullOrEmpty(variableName) || string.IsNullOrEmpty(variableValue))
		    {
		        return;
		    }

		    quotaVariables.Add(new KeyValuePair<string, string>(variableName, variableValue));
		}
		
		/// <summary>
		/// For each attribute, IsAttributeValid first nulls the unselected levels, then the
		/// attribute is nulled unless exactly one level stayed. Recursion enters only that
		/// remaining level, so everything under an invalid attribute is dropped. Example: levels A
		/// and B both selected makes the attribute invalid, and nothing below it survives.
		/// </summary>
		private static void PruneInvalidQuotaSelection( JToken currentLevel, IList<string> selectedLevels)
		{
		    JToken currentAttribute = currentLevel["attributes"];
		    if (currentAttribute != null)
		    {
		        for (var i = 0; i < currentAttribute.Count(); i++)
		        {
		            JToken attribute = currentAttribute[i];
		            if (!IsAttributeValid(attribute, selectedLevels))
		            {
		                currentAttribute[i] = null;
		            }
		            else
		            {
		                // First picks the single level left non-null by IsAttributeValid, so the
		                // validity pass must run before this line.
		                PruneInvalidQuotaSelection(attribute["levels"].First(l => l.Type != JTokenType.Null), selectedLevels);
		            }
		        }
		    }
		}
		
		/// <summary>
		/// Mutates the levels array in place even when it returns false.
		/// </summary>
		private static bool IsAttributeValid( JToken currentAttribute, IList<string> selectedLevels )
		{
		    JToken levels = currentAttribute["levels"];
		    if (levels == null)
		    {
		        // no levels at all?
		        return false;
		    }
		
		    var selectedCount = 0;
		    for (var i = 0; i < levels.Count(); i++)
		    {
		        JToken level = levels[i];
		        if (!selectedLevels.Contains((string)level["id"]))
		        {
		            levels[i] = null;
		        }
		        else
		        {
		            selectedCount++;
		        }
		    }
		
		    // Zero selected levels, or more than one, makes the attribute invalid.
		    return selectedCount == 1;
		}
		
		private static JArray FindAllSelectedLevels(JToken quota, JArray initialSelection, IEnumerable<KeyValuePair<string, string>> variables)
		{
			Ensure.ArgumentNotNull(quota, "quota");
			Ensure.ArgumentNotNull(initialSelection, "initialSelection");
			Ensure.ArgumentNotNull(quota, "variables");	// not explicitly checking on this one because an empty list of variables is somethingwe can handle.
			
			var levelMap = ProcessVariables(quota, variables);
		    
		    var preSelectedLevels = initialSelection.Select(l => (string)l).ToList();
		
			ProcessSelectedLevels(preSelectedLevels, levelMap);
		    
		    if (!preSelectedLevels.Contains("RootLevelId"))
		    {
		        preSelectedLevels.Add("RootLevelId");
		    }
		    return JArray.FromObject(preSelectedLevels);
		}
		
		/// <summary>
		/// For each variable with a non-null name, every level of every attribute whose
		/// odinVariable matches ignoring case gets an entry. The entry is true when the level's
		/// trimmed name equals the trimmed value ignoring case, and false otherwise, including for
		/// empty names or values. A later variable touching the same level id overwrites the
		/// earlier entry. Example: ("Gender", " male ") against Male(id m) and Female(id f) gives
		/// m=true, f=false.
		/// </summary>
		private static IDictionary<string, bool> ProcessVariables(JToken quota, IEnumerable<KeyValuePair<string, string>> variables)
		{
			var levelMap = new Dictionary<string, bool>();
		    
		    foreach (KeyValuePair<string, string> pair in variables)
		    {
		        if (pair.Key == null)
		        {
		            continue;
		        }
		
		        JToken[] attributes = FindAttributesByVariableName(quota, pair.Key).ToArray();
		        if (attributes.Length > 0)
		        {
		            foreach (JToken attr in attributes)
		            {
		                foreach (JToken level in attr["levels"])
		                {
		                    var levelKey = (string)level["name"];
		                    var selected = false;
		
		                    if (!string.IsNullOrEmpty(levelKey) && !string.IsNullOrEmpty(pair.Value))
		                    {
		                        selected = levelKey.Trim().Equals(pair.Value.Trim(), StringComparison.OrdinalIgnoreCase);
		                    }
		
		                    var levelId = (string) level["id"];
		                    levelMap[levelId] = selected;
		                }
		            }
		        }
		    }
		    return levelMap;
		}
		
		/// <summary>
		/// Collects every attribute in the tree whose odinVariable equals variableName ignoring
		/// case; an empty odinVariable never matches.
		/// </summary>
		private static IEnumerable<JToken> FindAttributesByVariableName(JToken root, string variableName)
		{
			var results = new List<JToken>();
		    QuotaJson.RecursiveTraverseQuotaItems(root, 
		        attribute =>
		        {
		            var variable = (string)attribute["odinVariable"];
		            return !string.IsNullOrEmpty(variable) &&
		                   variable.Equals(variableName, StringComparison.OrdinalIgnoreCase);
		        }, 
		        results.Add, 
		        level => true, 
		        level => { }, 
		        false);
		    return results;
		}
		
		/// <summary>
		/// Selected ids are added once and unselected ids are removed (first occurrence only). Ids
		/// absent from the map keep their initial state, so one variable can both add a level and
		/// deselect its siblings.
		/// </summary>
		private static void ProcessSelectedLevels(ICollection<string> preSelectedLevels, IEnumerable<KeyValuePair<string, bool>> levelMap)
		{
		    foreach (KeyValuePair<string, bool> pair in levelMap)
		    {
		        bool selected = pair.Value;
		        if (selected && !preSelectedLevels.Contains(pair.Key))
		        {
		            preSelectedLevels.Add(pair.Key);
		        }
		
		        if (!selected)
		        {
		            preSelectedLevels.Remove(pair.Key);
		        }
		    }
		}
	}
}
