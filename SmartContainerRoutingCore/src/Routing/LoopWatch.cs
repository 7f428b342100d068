/*
 * Counts timestamps per move key so a caller can spot an item bouncing between the same
 * containers. Record keeps only the newest threshold timestamps for a key and reports when the
 * oldest of them is still inside the window. After a report, further reports for that key are
 * suppressed for one window. Forget runs from Record at most once a second to trim expired data,
 * and wipes everything once the key count reaches its cap. Times are seconds supplied by the
 * caller, so every call must use the same clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartContainerRouting.Core.Routing
{
    /// <summary>
    /// Detects repeated moves of one item between one ordered source and destination pair.
    /// A key is reported once it has been recorded the threshold number of times within the
    /// window.
    /// </summary>
    public sealed class LoopWatch
    {
        private const double ForgetEverySeconds = 1;
        private const int MaxKeys = 1_024;

        private readonly int _threshold;
        private readonly double _window;
        private readonly Dictionary<string, Queue<double>> _events = new();
        private readonly Dictionary<string, double> _reportedAt = new();
        /// <summary>
        /// Starting at the minimum makes the first Record always run a trim pass.
        /// </summary>
        private double _nextForget = double.MinValue;

        public LoopWatch(int threshold, double windowSeconds)
        {
            _threshold = threshold;
            _window = windowSeconds;
        }

        public int TrackedKeys => _events.Count;

        /// <summary>Records one move and reports at most once per window for a qualifying key.</summary>
        public bool Record(string key, double now)
        {
            Forget(now);
            if (!_events.TryGetValue(key, out var history))
            {
                history = new Queue<double>();
                _events[key] = history;
            }

            // With threshold 3 and window 10, moves at 0, 4 and 8 leave the queue holding 0, 4, 8,
            // and 8 minus 0 is under 10, so the third call reports. A fourth move at 12 drops 0,
            // and 12 minus 4 is also under 10, but the report at 8 is still within the window, so
            // the call returns false.
            history.Enqueue(now);
            while (history.Count > _threshold)
            {
                history.Dequeue();
            }

            if (history.Count < _threshold || now - history.Peek() >= _window)
            {
                return false;
            }

            if (_reportedAt.TryGetValue(key, out var reported) && now - reported < _window)
            {
                return false;
            }

            _reportedAt[key] = now;
            return true;
        }

        /// <summary>Whether the key has a recent move that a diagnostic may report later.</summary>
        public bool HasRecent(string key, double now) =>
            _events.TryGetValue(key, out var history) &&
            history.Any(time => now - time < _window);

        private void Forget(double now)
        {
            // The watch is advisory, but its maps must remain bounded even if callers produce
            // an unusually large number of item/source/destination keys.
            if (now < _nextForget && _events.Count < MaxKeys)
            {
                return;
            }

            // The next pass is scheduled before any work, so a pass that hits the cap also resets
            // the once-a-second timer.
            _nextForget = now + ForgetEverySeconds;
            // At the cap, all history and report marks are dropped together, so previously
            // reported keys start over as if unseen.
            if (_events.Count >= MaxKeys)
            {
                _events.Clear();
                _reportedAt.Clear();
                return;
            }

            foreach (var history in _events.Values)
            {
                // Each queue holds times in arrival order, so while now never decreases, removing
                // from the front until an entry is inside the window trims every expired entry.
                while (history.Count > 0 && now - history.Peek() >= _window)
                {
                    history.Dequeue();
                }
            }

            // Keys are copied to an array first because a dictionary cannot be changed while it is
            // being enumerated.
            foreach (var key in _events
                         .Where(pair => pair.Value.Count == 0)
                         .Select(pair => pair.Key)
                         .ToArray())
            {
                _events.Remove(key);
            }

            foreach (var key in _reportedAt
                         .Where(pair => now - pair.Value >= _window)
                         .Select(pair => pair.Key)
                         .ToArray())
            {
                _reportedAt.Remove(key);
            }
        }
    }
}
