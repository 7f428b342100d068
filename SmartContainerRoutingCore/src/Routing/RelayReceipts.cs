/*
 * Keeps a list of delivery receipts inside one string so it can be stored in a single attribute.
 * Each receipt is sender:requestId:added, and receipts are joined by semicolons. TryFind scans the
 * receipts for a sender and id; Add appends a receipt and keeps only the newest capacity entries.
 * Parsing skips malformed segments, so corrupt text loses only those receipts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SmartContainerRouting.Core.Routing
{
    /// <summary>
    /// Receipts for inbound relay deliveries: a delivery is tagged with its sender's request id
    /// so a resent copy can be recognised and skipped.  Each receipt also keeps the count the
    /// accepted delivery added; the stored set is bounded so the oldest receipts age out first.
    /// </summary>
    public static class RelayReceipts
    {
        public const int DefaultCapacity = 64;

        /// <summary>Finds a receipt for this sender and id; <paramref name="added"/> is how much the accepted delivery added.</summary>
        public static bool TryFind(string? stored, long sender, long requestId, out int added)
        {
            // If the same pair was stored twice, the first receipt found wins.
            foreach (var (s, id, amount) in Parse(stored))
            {
                if (s == sender && id == requestId)
                {
                    added = amount;
                    return true;
                }
            }

            added = 0;
            return false;
        }

        /// <summary>
        /// Returns the stored value with a receipt appended, keeping at most
        /// <paramref name="capacity"/> entries.
        /// </summary>
        public static string Add(string? stored, long sender, long requestId, int added, int capacity = DefaultCapacity)
        {
            var entries = Parse(stored).ToList();
            entries.Add((sender, requestId, added));
            // Skip drops the oldest entries: 64 stored receipts plus one new one keep the last 64
            // and lose the first. Values are written in the invariant culture, matching the
            // parser. Add does not look for an existing receipt, so a repeated pair is stored
            // again.
            return string.Join(";", entries.Skip(Math.Max(0, entries.Count - capacity))
                .Select(entry => string.Join(":",
                    entry.Sender.ToString(CultureInfo.InvariantCulture),
                    entry.RequestId.ToString(CultureInfo.InvariantCulture),
                    entry.Added.ToString(CultureInfo.InvariantCulture))));
        }

        private static IEnumerable<(long Sender, long RequestId, int Added)> Parse(string? stored)
        {
            if (string.IsNullOrEmpty(stored))
            {
                yield break;
            }

            foreach (var segment in stored!.Split(';'))
            {
                var parts = segment.Split(':');
                // A segment must have exactly three parts that all parse, so an empty segment from
                // a stray separator is ignored.
                if (parts.Length == 3 &&
                    long.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var sender) &&
                    long.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var requestId) &&
                    int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var added))
                {
                    yield return (sender, requestId, added);
                }
            }
        }
    }
}
