/*
 * Reads and resolves level selections in a quota tree held as JSON, where a level may carry an
 * "attributes" array and each attribute a "levels" array. ExtractVariables walks the tree and maps
 * each selected level id to a pair: its parent attribute's odinVariable and the level's name.
 * DetermineValidSelectedLevels goes the other way. It merges an initial id selection with variable
 * values, prunes a deep copy so that each kept attribute has exactly one selected level, and
 * returns the ids still reachable as a compact JSON array. The class keeps no instance state
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Quota;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(IInterviewQuotaProcessor),
        Behavior = BindingBehavior.Singleton)]
    public class InterviewQuotaProcessor : IInterviewQuotaProcessor
    {
        /// <summary>
        /// Ids that match no level add nothing. A match on the root also adds nothing, because the
        /// search starts there with a null parent attribute. Duplicate ids add duplicate pairs.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> ExtractVariables(JToken quota, JArray selectedLevels) {
            Ensure.ArgumentNotNull(quota, "quota");
            Ensure.ArgumentNotNull(selectedLevels, "initialSelection");

            var quotaVariables = new List<KeyValuePair<string, string>>();

            foreach(string levelId in selectedLevels) {
				KeyValuePair<JToken, JToken> result;
				if(ExtractLevelAndItsParent(quota, null, levelId, out result)) {
					TryAddQuotaVariable(result, quotaVariables);
				}
            }

            return quotaVariables;
        }

        public string DetermineValidSelectedLevels(JToken quota, JArray initialSelection,
            IEnumerable<KeyValuePair<string, string>> variables) 
        {
            Ensure.ArgumentNotNull(quota, "quota");
            Ensure.ArgumentNotNull(initialSelection, "initialSelection");
            Ensure.ArgumentNotNull(variables, "variables");

			var preSelectedLevels = FindAllSelectedLevels(
				quota, initialSelection, variables).Select(l => (string) l).ToList();

            // Pruning writes nulls into the tree, so it runs on a deep copy and the caller's quota
            // is left unchanged.
            var preSelectedQuota = quota.DeepClone();
            if(!preSelectedLevels.Contains("RootLevelId")) { // no valid level selected
                return null;
            }

            // Afterwards every attribute still present has exactly one non-null level. Attributes
            // with zero or several selected levels are nulled, along with everything below them.
            PruneInvalidQuotaSelection(preSelectedQuota, preSelectedLevels);

            var validLevels = new JArray();
            // Only non-null attributes and levels are followed, and each level reached adds its
            // id. With attribute levels a1 and a2 and only a1 selected, a1's id is collected and
            // a2's is not.
            QuotaJson.RecursiveTraverseQuotaItems(preSelectedQuota,
                attribute => attribute.Type != JTokenType.Null,
                attribute => {},
                level => level.Type != JTokenType.Null,
                level => validLevels.Add(level["id"]),
			    true);

            return validLevels.ToString(Formatting.None);
        }

        /// <summary>
        /// Depth-first search through attributes[*].levels[*] for the first level whose "id" equals
        /// desiredLevelId, using a case-sensitive string comparison. It returns that level paired
        /// with the attribute holding it. On false the out value is a default pair.
        /// </summary>
        static bool ExtractLevelAndItsParent(JToken currentLevel, JToken currentParentAttribute, string desiredLevelId, out KeyValuePair<JToken, JToken> result)
        {
			result = new KeyValuePair<JToken, JToken>();
			if ((string)currentLevel["id"] == desiredLevelId) {
				result = new KeyValuePair<JToken, JToken>(currentLevel, currentParentAttribute);
				return true;
			}

            if (currentLevel["attributes"] != null) {
    			var attributes = currentLevel["attributes"];
			    foreach (var attribute in attributes) {
    			    foreach (var levelItem in attribute["levels"]) {
    				    if(ExtractLevelAndItsParent(levelItem, attribute, desiredLevelId, out result)) {						
						    return true;
					    }
    			    }
			    }
        	}

			return false;
		}

		/// <summary>
		/// Adds a pair of the parent attribute's odinVariable and the level's name only when there
		/// is a parent attribute and both strings are non-empty. Otherwise the list is untouched
		/// and the result is false.
		/// </summary>
		static bool TryAddQuotaVariable (KeyValuePair<JToken, JToken> result, ICollection<KeyValuePair<string, string>> quotaVariables) {
			var lastLevel = result.Key;
			var parentAttribute = result.Value;
			string levelName = (string) lastLevel["name"];
			if (parentAttribute == null) {
				return false;
			}

			string variableName = (string) parentAttribute["odinVariable"];
			if (string.IsNullOrEmpty(variableName) || string.IsNullOrEmpty(levelName)) {
				return false;
			}

			quotaVariables.Add (new KeyValuePair<string, string> (variableName, levelName));

			return true;
		}

        /// <summary>
        /// Recursive and mutating. An attribute left with anything other than one selected level is
        /// nulled as a whole, and a valid one is pruned further from its single remaining level.
        /// Items are overwritten with null rather than removed, so the index loops keep their
        /// positions.
        /// </summary>
        static void PruneInvalidQuotaSelection(JToken currentLevel, IList<string> selectedLevels)
        {
			var attributes = currentLevel["attributes"];
            if (attributes == null) {
                return;
            }

			for(int index = 0; index < attributes.Count(); index++) {
				var attribute = attributes[index];
				if(!IsAttributeValid(attribute, selectedLevels)) {
					attributes[index] = null;
					continue;
				}

				var levels = attribute["levels"];
				// IsAttributeValid has just left exactly one non-null level here, so First finds
				// it.
				var levelToReview = levels.First(l => l.Type != JTokenType.Null);
				PruneInvalidQuotaSelection(levelToReview, selectedLevels);
			}
        }

        /// <summary>
        /// Nulls every level whose id is not selected, even when the result is false. Example:
        /// levels a, b and c with a and c selected give a count of 2 and false. With only b
        /// selected, a and c are nulled and the result is true. A missing "levels" key makes the
        /// attribute invalid.
        /// </summary>
        private static bool IsAttributeValid(JToken currentAttribute, IList<string> selectedLevels) {
            var levels = currentAttribute["levels"];
            if (levels == null) {
                return false;
            }

			int selectedAttributeCount = 0;
			for(int index = 0; index < levels.Count(); index++) {
				var level = levels[index];
				if(!selectedLevels.Contains((string)level["id"])) {
					levels[index] = null;
					continue;
				}

				selectedAttributeCount++;
			}

            return selectedAttributeCount == 1;
        }

        /// <summary>
        /// Starts from initialSelection, lets the variable map add matching levels and drop
        /// non-matching ones, then appends "RootLevelId" if it is absent.
        /// </summary>
        private static JArray FindAllSelectedLevels (JToken quota, JArray initialSelection, 
            IEnumerable<KeyValuePair<string, string>> variables)
        {
			Ensure.ArgumentNotNull(quota, "quota");
			Ensure.ArgumentNotNull(initialSelection, "initialSelection");
            Ensure.ArgumentNotNull(variables, "variables");

            var variableValues = ProcessVariables(quota, variables);

			var preSelectedLevels = initialSelection.Select(l => (string) l).ToList();
			ProcessSelectedLevels(preSelectedLevels, variableValues);

            if(!preSelectedLevels.Contains("RootLevelId")) {
                preSelectedLevels.Add("RootLevelId");
            }

            return JArray.FromObject(preSelectedLevels);
        }

        /// <summary>
        /// Maps the id of every level under each attribute whose odinVariable matches a variable
        /// name to whether that level's name equals the variable's value. Both strings are trimmed
        /// and case is ignored. Example: ("gender", " male ") over levels Male and Female gives
        /// true for Male and false for Female. A later variable overwrites an earlier entry for the
        /// same level id.
        /// </summary>
        private static Dictionary<string, bool> ProcessVariables(JToken quota, IEnumerable<KeyValuePair<string, string>> variables) {
            
            var levelMap = new Dictionary<string, bool>();

            foreach(var item in variables) {
                var key = item.Key;
                if(key == null) {
                    continue;
                }

                JToken[] attributes = FindAttributesByVariableName(quota, key).ToArray();
                if(attributes.Length == 0) {
                    continue;
                }

                foreach(var attribute in attributes) {
                    foreach(var level in attribute["levels"]) {

                        string levelName = (string) level["name"];
                        bool isValueSelected = false;
                        if(!string.IsNullOrEmpty(levelName) && !string.IsNullOrEmpty(item.Value)) {
                            isValueSelected = levelName.Trim().Equals(item.Value.Trim(), StringComparison.OrdinalIgnoreCase);
                        }

                        string levelId = (string) level["id"];
                        levelMap[levelId] = isValueSelected;
                    }                        
                }
            }

            return levelMap;
        }        

        /// <summary>
        /// Matches odinVariable ignoring case under the invariant culture. Every level is descended
        /// into, but nothing is collected from levels.
        /// </summary>
        private static IEnumerable<JToken> FindAttributesByVariableName (JToken root, string variableName)
        {
            var attributes = new List<JToken>();
            
            QuotaJson.RecursiveTraverseQuotaItems(root,
                attribute => {
            string attributeOdinVariable = (string) attribute[QuotaJson.OdinVariable];
                    return (!string.IsNullOrEmpty(attributeOdinVariable) &&
                        attributeOdinVariable.Equals(variableName, StringComparison.InvariantCultureIgnoreCase));
                },
                attributes.Add,
                level => true,
                level => {},
            false);

            return attributes;
        }

        /// <summary>
        /// A true entry adds its id once, and a false entry removes one occurrence of it. Ids
        /// absent from the map keep their state from the initial selection.
        /// </summary>
        private static void ProcessSelectedLevels(ICollection<string> preSelectedLevels, IEnumerable<KeyValuePair<string, bool>> levelMap) {
            foreach(var item in levelMap) {
       
                bool isValueSelected = item.Value;
                if(isValueSelected && !preSelectedLevels.Contains(item.Key)) {
                    preSelectedLevels.Add(item.Key);
                }

                if(!isValueSelected) {
                    preSelectedLevels.Remove(item.Key);
                }
            }
        }
    }
}
