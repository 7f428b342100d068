/*
 * Works out which stacks in a container are new since a remembered snapshot. ComputeBudget turns
 * both snapshots into per-type totals and subtracts them, giving how many units of each type
 * arrived. SelectWithinBudget then walks the candidate stacks in order, accepts each one whose
 * whole count still fits its type's remaining budget, and spends that budget. The budget
 * dictionary is modified in place, so it cannot be reused for a second selection.
 */
using System;
using System.Collections.Generic;

namespace SmartContainerRouting.Core.Routing
{
    /// <summary>
    /// Decides which stacks in a container were not there when it was last processed, by
    /// diffing the current contents against a remembered snapshot one item type at a time.
    /// </summary>
    public static class NewArrivalFilter
    {
        /// <summary>
        /// Sums each distinct item type in both lists and returns, per type, the current total
        /// minus the known total.
        /// </summary>
        public static Dictionary<string, int> ComputeBudget(
            IReadOnlyList<ItemTypeQuantity> knownStacks,
            IReadOnlyList<ItemTypeQuantity> currentStacks)
        {
            var current = SumByType(currentStacks);
            var known = SumByType(knownStacks);
            foreach (var item in known)
            {
                // Types found only in the known snapshot end with a negative budget, and types
                // found only in the current one keep their full total. For example, known wood 10
                // against current wood 15 and stone 4 gives wood 5 and stone 4.
                var remaining = (current.TryGetValue(item.Key, out var amount) ? amount : 0) - item.Value;
                current[item.Key] = remaining;
            }

            return current;
        }

        /// <summary>
        /// Consumes <paramref name="budgetByType"/> in candidate order, returning the candidates
        /// that fit within the remaining budget.
        /// </summary>
        public static IReadOnlyList<T> SelectWithinBudget<T>(
            Dictionary<string, int> budgetByType,
            IReadOnlyList<T> candidates,
            Func<T, ItemTypeQuantity> toStack)
        {
            var selected = new List<T>();
            foreach (var candidate in candidates)
            {
                var stack = toStack(candidate);
                var remaining = budgetByType.TryGetValue(stack.ItemType, out var amount) ? amount : 0;
                // Stacks are taken whole or not at all, so with a budget of 5, candidates of 3, 4
                // and 2 take the 3 and the 2. A missing budget accepts only zero-count stacks, and
                // a negative budget accepts none.
                if (remaining >= stack.Stack)
                {
                    selected.Add(candidate);
                    budgetByType[stack.ItemType] = remaining - stack.Stack;
                }
            }

            return selected;
        }

        /// <summary>
        /// Convenience composition of <see cref="ComputeBudget"/> and
        /// <see cref="SelectWithinBudget{T}(Dictionary{string, int}, IReadOnlyList{T}, Func{T, ItemTypeQuantity})"/>.
        /// </summary>
        public static IReadOnlyList<T> SelectGenuinelyNew<T>(
            IReadOnlyList<ItemTypeQuantity> knownStacks,
            IReadOnlyList<ItemTypeQuantity> currentStacks,
            IReadOnlyList<T> candidates,
            Func<T, ItemTypeQuantity> toStack) =>
            SelectWithinBudget(ComputeBudget(knownStacks, currentStacks), candidates, toStack);

        private static Dictionary<string, int> SumByType(IReadOnlyList<ItemTypeQuantity> stacks)
        {
            var totals = new Dictionary<string, int>();
            foreach (var stack in stacks)
            {
                // Several entries of the same type add up to one total.
                totals[stack.ItemType] =
                    (totals.TryGetValue(stack.ItemType, out var amount) ? amount : 0) + stack.Stack;
            }

            return totals;
        }
    }
}
