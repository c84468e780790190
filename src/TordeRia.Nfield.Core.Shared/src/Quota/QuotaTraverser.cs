/*
 * Marks the levels of a quota tree that a sample record falls into. GetTraversedQuotaLevel builds
 * a predicate and walks the tree from the root with it. The predicate compares a level's name with
 * the record's value for the parent attribute's variable. For each matching level the walk sets
 * IsQuotaCounted and calls the caller's action, and it descends only below matching levels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.Quota
{
    [Binding(typeof(IQuotaTraverser), Behavior = BindingBehavior.SingleInstancePerContainer)]
    public class QuotaTraverser : MarshalByRefObject, IQuotaTraverser
    {
        public IQuotaLevel GetTraversedQuotaLevel(IEnumerable<KeyValuePair<string, string>> extendedSampleRecord, IQuotaLevel quota,
            Action<IQuotaLevel> actionOverTheLocatedLevel)
        {
            var foundLevelAndTraverseQuotaPredicate = LocateQuotaMatchingSampleRecordLevelCount(extendedSampleRecord, actionOverTheLocatedLevel);
            // The root is checked under the variable name RootLevelId, so the record needs that
            // key with the root's name as its value. For example, a record of ("RootLevelId",
            // "Target") and ("Gender", "Male") marks the root and the Male level under a Gender
            // attribute. Without the root entry, nothing is marked.
            Traverse(quota, QuotaJson.RootLevelId, foundLevelAndTraverseQuotaPredicate);
            // Returns the same object it was given, now modified in place.
            return quota;
        }

        void Traverse(IQuotaLevel level, string odinVariable, Func<IQuotaLevel, string, bool> func)
        {
            Ensure.ArgumentNotNull(level, "level");
            Ensure.ArgumentNotNull(func, "func");

            if (func(level, odinVariable))
            {
                // Flags are only ever set to true. A level that does not match keeps whatever
                // value it had before.
                level.IsQuotaCounted = true;
            }
            else
            {
                return;
            }

            foreach (var child in level.AttributesAsInterface)
            {
                foreach (var childOfChild in child.LevelsAsInterface)
                {
                    Traverse(childOfChild, child.OdinVariable, func);
                }
            }
        }

        static Func<IQuotaLevel, string, bool> LocateQuotaMatchingSampleRecordLevelCount(IEnumerable<KeyValuePair<string, string>> extendedSampleRecord, Action<IQuotaLevel> action)
        {
            Ensure.ArgumentNotNull(extendedSampleRecord, "extendedSampleRecord");
            return (level, odinVariable) =>
            {
                // SingleOrDefault throws if two keys are equal after trimming and ignoring case.
                // If no key matches, it returns a default pair whose Value is null, and the
                // predicate returns false.
                var sampleRecordName = extendedSampleRecord
                    .SingleOrDefault(sr => sr.Key.Trim().Equals(odinVariable?.Trim(), StringComparison.OrdinalIgnoreCase));
                // The record value is trimmed but level.Name is not, and both are compared
                // ignoring case. For example, " Male " matches "male", but "Male" does not match a
                // level named " Male".
                if (sampleRecordName.Value == null || !sampleRecordName.Value.Trim().Equals(level.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                // The action runs before the children are visited, so it sees a parent before any
                // of that parent's children.
                action(level);

                return true;
            };
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
