/*
 * Keeps two per-chest block lists for relaying. Unanswered chests are tied to the holder that was
 * current, and refused chests are tied to that holder and a state value. IsBlocked matches only
 * when the current holder, and for refusals the current state, equal the recorded ones. Any change
 * lets the chest be tried again without clearing the mark.
 */
using System.Collections.Generic;
using System.Linq;

namespace SmartContainerRouting.Core.Routing
{
    /// <summary>
    /// Remembers which chests proved unreachable (or refused) for a particular holder.  A mark
    /// is valid only while the same holder is current and, for refusals, while the chest's
    /// state is unchanged; either shift makes the chest eligible again.
    /// </summary>
    public sealed class RelayReachability
    {
        private readonly Dictionary<string, long> _unanswered = new();
        private readonly Dictionary<string, (long Holder, uint State)> _refused = new();

        public void MarkUnanswered(string chestId, long holder) => _unanswered[chestId] = holder;

        public void MarkRefused(string chestId, long holder, uint state) =>
            _refused[chestId] = (holder, state);

        /// <summary>
        /// A chest marked in both lists is counted once.
        /// </summary>
        public int MarkedCount => _unanswered.Keys.Union(_refused.Keys).Count();

        public bool HasMark(string chestId) =>
            _unanswered.ContainsKey(chestId) || _refused.ContainsKey(chestId);

        public bool IsBlocked(string chestId, long currentHolder, uint currentState) =>
            (_unanswered.TryGetValue(chestId, out var holder) && holder == currentHolder) ||
            (_refused.TryGetValue(chestId, out var refusal) &&
             refusal.Holder == currentHolder && refusal.State == currentState);

        /// <summary>Drops every mark.</summary>
        public void PlayersChanged() => Clear();

        /// <summary>
        /// Only refusals are dropped; unanswered marks survive a group change.
        /// </summary>
        public void GroupsChanged() => _refused.Clear();

        public void Clear()
        {
            _unanswered.Clear();
            _refused.Clear();
        }
    }
}
