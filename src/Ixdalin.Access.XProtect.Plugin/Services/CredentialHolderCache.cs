/*
 * Caches credential holders fetched from the access client, keyed by Id, and evicts by hit count.
 * GetCredentialHolder serves cached entries and counts each hit; on a miss it fetches through the
 * client provider and stores the result, trimming the least-hit entries first when the cache is
 * full. All dictionary access happens under one lock, while remote fetches and EntriesRemoved
 * notifications run outside it. Full drops, targeted drops and trims each report their removed
 * holders through EntriesRemoved when at least one was removed.
 */
using Ixdalin.Platform.Access.Client;
using Ixdalin.Platform.Access.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Access.XProtect.Plugin.Services
{
    public class CredentialHolderCache : ICredentialHolderCache
    {
        private class CredentialHolderEntry
        {
            public CredentialHolder CredentialHolder { get; }
            public uint HitCount { get; set; }

            public CredentialHolderEntry(CredentialHolder credentialHolder)
            {
                CredentialHolder = credentialHolder;
                // Starts at one because creating the entry is itself the first access.
                HitCount++;
            }
        }

        private readonly IClientProvider _clientProvider;
        private readonly int _maxEntries;
        private readonly int _dropSize;
        private readonly object _syncLock = new object();

        private readonly Dictionary<string, CredentialHolderEntry> _credentialHolders =
            new Dictionary<string, CredentialHolderEntry>();

        /// <summary>
        /// The defaults keep up to 1000 entries and evict 333 at a time when full. Both values must
        /// be positive, and dropSize may not exceed maxEntries.
        /// </summary>
        public CredentialHolderCache(
            IClientProvider clientProvider,
            int maxEntries = 1000,
            int dropSize = 333)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));

            if (maxEntries <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxEntries));
            }

            if (dropSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(dropSize));
            }

            if (dropSize > maxEntries)
            {
                throw new ArgumentException("Drop size cannot be greater than max entries.");
            }

            _maxEntries = maxEntries;
            _dropSize = dropSize;
        }

        public int Count
        {
            get
            {
                lock (_syncLock)
                {
                    return _credentialHolders.Count;
                }
            }
        }

        public event EventHandler<IEnumerable<CredentialHolder>> EntriesRemoved;

        public CredentialHolder GetCredentialHolder(string credentialHolderId)
        {
            lock (_syncLock)
            {
                if(_credentialHolders.ContainsKey(credentialHolderId))
                {
                    var entry = _credentialHolders[credentialHolderId];
                    entry.HitCount++;

                    return entry.CredentialHolder;
                }
            }

            // The lock is released before this call, so the remote fetch does not block other
            // callers. A holder that is not found is returned as null and not cached, so the next
            // request for that id fetches again.
            var credentialHolder = _clientProvider.Client.CredentialHolders.Get(credentialHolderId);

            if (credentialHolder == null)
            {
                return null;
            }

            CacheCredentialHolder(credentialHolder);

            return credentialHolder;
        }

        public void DropCache()
        {
            var removed = new List<CredentialHolderEntry>();

            lock (_syncLock)
            {
                removed.AddRange(_credentialHolders.Values.ToList());
                _credentialHolders.Clear();
            }

            NotifyEntriesRemoved(removed);
        }

        public void DropEntries(IEnumerable<string> credentialHolderIds)
        {
            var removed = new List<CredentialHolderEntry>();

            lock (_syncLock)
            {
                foreach(var credentialHolderId in credentialHolderIds)
                {
                    if(_credentialHolders.TryGetValue(credentialHolderId, out var entry))
                    {
                        removed.Add(entry);
                    }
                }

                foreach(var removedEntry in removed)
                {
                    // Entries are removed by the holder's own Id, which is the key
                    // CacheCredentialHolder stored them under.
                    _credentialHolders.Remove(removedEntry.CredentialHolder.Id);
                }
            }

            NotifyEntriesRemoved(removed);
        }

        private void CacheCredentialHolder(CredentialHolder credentialHolder)
        {
            // Example with the defaults: at Count 1000, one more entry would exceed 1000, so
            // TrimCache drops 333 entries, leaving 667, and the new entry makes 668.
            if (Count + 1 > _maxEntries)
            {
                TrimCache();
            }

            lock (_syncLock)
            {
                var entry = new CredentialHolderEntry(credentialHolder);

                // The indexer overwrites any existing entry for the same Id, which resets its hit
                // count to one.
                _credentialHolders[credentialHolder.Id] = entry;
            }
        }

        private void TrimCache()
        {
            var removed = new List<CredentialHolderEntry>();

            lock (_syncLock)
            {
                // Lowest hit counts go first. OrderBy keeps source order for equal counts, so ties
                // follow the dictionary's enumeration order.
                removed.AddRange(
                    _credentialHolders.Values
                        .OrderBy(e => e.HitCount)
                        .Take(_dropSize)
                        .ToList());

                foreach (var removedEntry in removed)
                {
                    _credentialHolders.Remove(removedEntry.CredentialHolder.Id);
                }
            }

            // Raised after the lock is released, so handlers run without the cache lock held.
            NotifyEntriesRemoved(removed);
        }

        private void NotifyEntriesRemoved(IReadOnlyCollection<CredentialHolderEntry> removedEntries)
        {
            if (removedEntries.Any())
            {
                // Select is lazy, so the holders are projected from the removed list when a
                // handler enumerates the sequence.
                EntriesRemoved?.Invoke(this, removedEntries.Select(e => e.CredentialHolder));
            }
        }
    }
}
