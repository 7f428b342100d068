/*
 * Keeps outgoing relay requests under random ids until they are answered or abandoned. Start
 * registers a request, and TryComplete removes it when a reply arrives. Tick is called
 * periodically: it reports requests older than the resend interval for resending and drops those
 * that have used all their attempts, putting their destination on cooldown. The caller does the
 * actual sending; the ledger only decides timing. Cooldowns are kept per destination id and are
 * set either by Tick or directly by MarkRejected.
 */
using System;
using System.Collections.Generic;

namespace SmartContainerRouting.Core.Routing
{
    /// <summary>
    /// Tracks item requests still waiting for an answer.  Each request carries a random,
    /// non-zero id; the ledger resends after each interval, gives up after a bounded number of
    /// attempts, and puts a destination it gave up on (or that was rejected) on cooldown.
    /// </summary>
    public sealed class RelayLedger<TPayload>
    {
        private readonly double _resendAfter;
        private readonly int _maxAttempts;
        private readonly double _cooldown;
        private readonly Dictionary<long, PendingRequest> _pending = new();
        /// <summary>
        /// IsCoolingDown compares against the stored deadline, so an entry whose deadline has
        /// passed acts as no cooldown.
        /// </summary>
        private readonly Dictionary<string, double> _cooldownUntil = new(StringComparer.Ordinal);
        private readonly Random _random = new();

        public RelayLedger(double resendAfterSeconds, int maxAttempts, double cooldownSeconds)
        {
            _resendAfter = resendAfterSeconds;
            _maxAttempts = maxAttempts;
            _cooldown = cooldownSeconds;
        }

        public int PendingCount => _pending.Count;

        public IEnumerable<PendingRequest> Pending => _pending.Values;

        /// <summary>Registers a new request and returns its unique, never-zero id.</summary>
        public long Start(string destinationId, TPayload payload, double now)
        {
            long id;
            do
            {
                var bytes = new byte[8];
                _random.NextBytes(bytes);
                // Eight random bytes give a full-range 64-bit id. The loop retries on zero or on a
                // collision, so a pending id is unique within this ledger.
                id = BitConverter.ToInt64(bytes, 0);
            }
            while (id == 0 || _pending.ContainsKey(id));

            _pending[id] = new PendingRequest(id, destinationId, payload, now);
            return id;
        }

        /// <summary>
        /// Takes a pending request off the ledger when its answer arrives.  Only the first
        /// answer for an id is believed; later ones return false.
        /// </summary>
        public bool TryComplete(long requestId, out PendingRequest request)
        {
            // Removing the request on the first answer means a second answer for the same id finds
            // nothing and returns false.
            if (_pending.TryGetValue(requestId, out request!))
            {
                _pending.Remove(requestId);
                return true;
            }

            return false;
        }

        /// <summary>Advances all requests and reports what should be resent or given up on.</summary>
        public DueRequests Tick(double now)
        {
            var resend = new List<PendingRequest>();
            var giveUp = new List<PendingRequest>();
            foreach (var request in _pending.Values)
            {
                // Measured from the last send, so each resend restarts the interval.
                if (now - request.SentAt < _resendAfter)
                {
                    continue;
                }

                // Attempts starts at 1, so with maxAttempts 3 a request is sent, resent twice, and
                // given up on the first tick after the third send's interval has passed.
                if (request.Attempts >= _maxAttempts)
                {
                    giveUp.Add(request);
                }
                else
                {
                    request.Attempts++;
                    request.SentAt = now;
                    resend.Add(request);
                }
            }

            // Removal happens after the loop because the dictionary cannot change while it is
            // being enumerated above.
            foreach (var request in giveUp)
            {
                _pending.Remove(request.RequestId);
                MarkRejected(request.DestinationId, now);
            }

            return new DueRequests(resend, giveUp);
        }

        /// <summary>
        /// Overwrites any earlier deadline, restarting the cooldown from now.
        /// </summary>
        public void MarkRejected(string destinationId, double now) =>
            _cooldownUntil[destinationId] = now + _cooldown;

        public bool IsCoolingDown(string destinationId, double now) =>
            _cooldownUntil.TryGetValue(destinationId, out var until) && now < until;

        public sealed class PendingRequest
        {
            internal PendingRequest(long requestId, string destinationId, TPayload payload, double sentAt)
            {
                RequestId = requestId;
                DestinationId = destinationId;
                Payload = payload;
                SentAt = sentAt;
                Attempts = 1;
            }

            public long RequestId { get; }

            public string DestinationId { get; }

            public TPayload Payload { get; }

            /// <summary>
            /// Tick sets this on each resend, which restarts the interval counted on the check
            /// above.
            /// </summary>
            public double SentAt { get; internal set; }

            public int Attempts { get; internal set; }
        }

        public sealed class DueRequests
        {
            internal DueRequests(
                IReadOnlyList<PendingRequest> resend,
                IReadOnlyList<PendingRequest> giveUp)
            {
                Resend = resend;
                GiveUp = giveUp;
            }

            public IReadOnlyList<PendingRequest> Resend { get; }

            public IReadOnlyList<PendingRequest> GiveUp { get; }
        }
    }
}
