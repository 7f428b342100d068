/*
 * Memoises the last decoded group registry under its exact source string. Get decodes only when
 * the source differs ordinally from the stored one. Set seeds the memo with a registry decoded
 * elsewhere. TryGet maps a null source to the empty registry without touching the memo. Only one
 * source is held, so alternating between two sources decodes on every switch.
 */
using System;
using SmartContainerRouting.Core.Model;

namespace SmartContainerRouting.Core.Persistence
{
    /// <summary>
    /// The decoded-registry memo a container block uses to avoid re-parsing the same source
    /// on every access.  Handling null registries stays with the adapter.
    /// </summary>
    public sealed class GroupRegistryCache
    {
        private readonly Func<string, GroupRegistry> _decode;
        private bool _hasValue;
        private string? _source;
        private GroupRegistry _registry = GroupRegistry.Empty;

        public GroupRegistryCache(Func<string, GroupRegistry> decode) =>
            _decode = decode ?? throw new ArgumentNullException(nameof(decode));

        /// <summary>The registry for <paramref name="source"/>, decoding only on a key change.</summary>
        public GroupRegistry Get(string source)
        {
            if (!_hasValue || !string.Equals(_source, source, StringComparison.Ordinal))
            {
                _source = source;
                _registry = _decode(source);
                _hasValue = true;
            }

            return _registry;
        }

        /// <summary>Stores a registry already decoded from <paramref name="source"/>.</summary>
        public void Set(string source, GroupRegistry registry)
        {
            // The decoder is not called, so the next Get with the same source returns this
            // registry as given.
            _source = source;
            _registry = registry;
            _hasValue = true;
        }

        /// <summary>
        /// The registry for <paramref name="source"/>, or false with an empty registry when the
        /// source is missing.
        /// </summary>
        public bool TryGet(string? source, out GroupRegistry registry)
        {
            // A null source leaves the memo unchanged, so the next Get still sees the previous
            // source.
            if (source is null)
            {
                registry = GroupRegistry.Empty;
                return false;
            }

            registry = Get(source);
            return true;
        }
    }
}
