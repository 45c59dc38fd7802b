/*
 * Keeps at most one access request per reader id, guarded by a single lock. Every public call
 * first purges expired entries, so stale requests disappear only when the cache is used. Adding a
 * request replaces any existing entry for the same reader and logs the replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Access.XProtect.Plugin.Constants;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Services
{
    public class AccessRequestCache : IAccessRequestCache
    {
        private readonly TimeSpan _accessRequestLifetime;
        private readonly object _lock = new object();
        private readonly Dictionary<string, AccessRequest> _accessRequests = new Dictionary<string, AccessRequest>();

        /// <summary>
        /// Only negative lifetimes are rejected, so zero is accepted; the default is 60 seconds.
        /// </summary>
        public AccessRequestCache(double lifetimeSeconds = 60)
        {
            if (lifetimeSeconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(lifetimeSeconds));
            }

            _accessRequestLifetime = TimeSpan.FromSeconds(lifetimeSeconds);
        }

        public AccessRequest GetLastAccessRequest(string readerId)
        {
            lock (_lock)
            {
                ExpireAccessRequests();

                // Returns null when the reader has no live request.
                _accessRequests.TryGetValue(readerId, out var accessRequest);
                return accessRequest;
            }
        }

        public void AddAccessRequest(AccessRequest accessRequest)
        {
            lock (_lock)
            {
                ExpireAccessRequests();

                var readerId = accessRequest.ReaderId;
                if (_accessRequests.TryGetValue(readerId, out var existing))
                {
                    ACUtil.Log(false, LogLocation.EventManager, $"Replacing access request ({existing}) " +
                        $"with ({accessRequest})");
                }

                _accessRequests[readerId] = accessRequest;
            }
        }

        public bool RemoveAccessRequest(AccessRequest accessRequest)
        {
            lock (_lock)
            {
                ExpireAccessRequests();

                var readerId = accessRequest.ReaderId;
                // Removes the entry only when it is this same instance; AccessRequest does not
                // override equality. If a newer request has replaced it for this reader, that
                // entry is left alone and false is returned.
                if (!_accessRequests.TryGetValue(readerId, out var existing) || existing != accessRequest)
                {
                    ACUtil.Log(false, LogLocation.EventManager, $"Cannot find access request ({accessRequest}), " +
                        $"it may already been removed or replaced");

                    return false;
                }

                ACUtil.Log(false, LogLocation.EventManager, $"Removing access request: {accessRequest}");

                return _accessRequests.Remove(readerId);
            }
        }

        private void ExpireAccessRequests()
        {
            // Monitor locks are re-entrant, so taking _lock again while a public method holds it
            // does not block.
            lock (_lock)
            {
                // Both conditions must hold. With a 60-second lifetime, a request seen at 0s that
                // expires at 33s stays until past 60s, while one that expires at 90s stays until
                // past 90s.
                var expiredItems = _accessRequests.Values
                    .Where(e => DateTimeOffset.UtcNow - e.SeenTime > _accessRequestLifetime && e.HasExpired)
                    .ToList();

                foreach (var expiredItem in expiredItems)
                {
                    ACUtil.Log(false, LogLocation.EventManager, $"Expiring access request: {expiredItem}]");

                    _accessRequests.Remove(expiredItem.ReaderId);
                }
            }
        }
    }
}
