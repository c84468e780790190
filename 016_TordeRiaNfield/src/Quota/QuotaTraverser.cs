/*
 * Marks the quota levels a sample record falls into by walking the tree depth first from the root.
 * A level matches when its name equals the record's value for the variable of its parent
 * attribute. A matching level is passed to the caller's action and then flagged as counted, and a
 * level that fails stops its branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.Quota {
  [Binding(typeof(IQuotaTraverser), Behavior = BindingBehavior.Singleton)]
  public class QuotaTraverser : MarshalByRefObject, IQuotaTraverser {
    public IQuotaLevel GetTraversedQuotaLevel(IEnumerable<KeyValuePair<string, string>> extendedSampleRecord, IQuotaLevel quota, Action<IQuotaLevel> actionOverTheLocatedLevel)
    {
      var searchPredicate = LocateQuotaMatchingSampleRecordLevelCount(extendedSampleRecord, actionOverTheLocatedLevel);
      // The root matches only through a record entry keyed RootLevelId whose value equals the
      // root's name, and without that entry nothing is marked.
      Traverse(quota, "RootLevelId", searchPredicate);
      return quota;
    }

    void Traverse(IQuotaLevel level, string odinVariable, Func<IQuotaLevel, string, bool> func) {
      Ensure.ArgumentNotNull(level, "level");
      Ensure.ArgumentNotNull(func, "func");
      if (func(level, odinVariable)) {
        level.IsQuotaCounted = true;
      } else {
        return; //stop processing this branch
      }

      foreach (var attribute in level.GetAttributesAsInterface()) {
        foreach (var levelItem in attribute.GetLevelsAsInterface()) {
          Traverse(levelItem, attribute.OdinVariable, func);
        }
      }
    }

    static Func<IQuotaLevel, string, bool> LocateQuotaMatchingSampleRecordLevelCount(IEnumerable<KeyValuePair<string, string>> extendedSampleRecord, Action<IQuotaLevel> action) {
      Ensure.ArgumentNotNull(extendedSampleRecord, "extendedSampleRecord");
      return (level, odinVariable) => {
        // SingleOrDefault throws if two keys match after trimming. With no match, the default
        // pair's null Value fails the level.
        var extendedSampleRecordItem = extendedSampleRecord.SingleOrDefault(sr => sr.Key.Trim().Equals(odinVariable?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (extendedSampleRecordItem.Value == null || !extendedSampleRecordItem.Value.Trim().Equals(level.Name, StringComparison.OrdinalIgnoreCase)) {
          return false;
        }
        action(level);
        return true;
      };
    }

    public override object InitializeLifetimeService() {
      // Returning null gives this remoting object no lease expiry.
      return null;
    }
  }
}
