/*
 * Serves credential holder lookups and searches for the host. Single lookups read from a
 * credential holder cache, while searches query the access client by first name and then by last
 * name and merge the hits. Both paths create a client context and pass the raw holders to the
 * mapper to produce platform objects. The constructor subscribes to the cache's EntriesRemoved
 * event, so removed holders are reported to the host as invalidated by id.
 */
namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VideoOS.Platform.AccessControl.Plugin;

    using Ixdalin.Access.XProtect.Plugin.Configuration;
    using Ixdalin.Access.XProtect.Plugin.Constants;
    using Ixdalin.Access.XProtect.Plugin.Extensions;
    using Ixdalin.Access.XProtect.Plugin.Services;

    public class AccessCredentialHolderManager : ACCredentialHolderManager, ICredentialHolderManager
    {
        #region Private Fields

        private readonly IClientProvider _clientProvider;
        private readonly ICredentialHolderCache _credentialHolderCache;
        private readonly ICredentialHolderMapper _mapper;

        #endregion

        #region Constructor

        public AccessCredentialHolderManager(
            IClientProvider clientProvider,
            ICredentialHolderCache credentialHolderCache,
            ICredentialHolderMapper mapper)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _credentialHolderCache = credentialHolderCache ?? throw new ArgumentNullException(nameof(credentialHolderCache));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));

            _credentialHolderCache.EntriesRemoved += OnEntriesRemoved;
        }

        #endregion

        #region ICredentialHolderManager Implementation

        public ACCredentialHolderManager ACCredentialHolderManager => this;

        #endregion

        #region Base Overrides

        public override bool CredentialHolderImageOverrideEnabled => false;

        public override bool CredentialHolderSearchSupported => true;

        public override ACCredentialHolder GetCredentialHolder(string credentialHolderId)
        {
            ACUtil.Log(false, LogLocation.CredentialHolderManager, "Looking up: " + credentialHolderId);

            // Null or empty ids return null without touching the cache, as does an id the cache
            // does not hold.
            if (string.IsNullOrEmpty(credentialHolderId))
            {
                return null;
            }

            var entry = _credentialHolderCache.GetCredentialHolder(credentialHolderId);

            if (entry == null)
            {
                var message = "No credential holder with id '" + credentialHolderId + " was found";
                ACUtil.Log(false, LogLocation.CredentialHolderManager, message);
                return null;
            }

            // A new context is created for each lookup and handed to the mapper with the cached
            // entry.
            var context = _clientProvider.CreateContext();

            return _mapper.Map(entry, context);
        }

        public override ACCredentialHolderSearchResults SearchCredentialHolders(string searchString, int searchLimit)
        {
            // Empty search text or a limit of zero or less returns an empty result with the
            // more-results flag false, without querying the client.
            if (string.IsNullOrEmpty(searchString) || searchLimit <= 0)
            {
                return new ACCredentialHolderSearchResults(Enumerable.Empty<ACCredentialHolderSearchResult>(),
                                                           false);
            }

            // Search both first-name and last-name, merge results, deduplicate by CredentialHolder.Id.
            var merged = new Dictionary<string, Platform.Access.Client.Models.CredentialHolder>();

            // The first query passes the text as the first-name argument; the second passes null
            // there and the text as the last-name argument. Either response may be null and is
            // then skipped.
            var byFirstName = _clientProvider.Client.CredentialHolders.Query(searchString);
            if (byFirstName != null)
            {
                foreach (var ch in byFirstName.CredentialHolders)
                {
                    // Only the first holder with a given Id is kept, so a holder matching both
                    // names appears once, taken from the first-name results.
                    if (!merged.ContainsKey(ch.Id))
                        merged.Add(ch.Id, ch);
                }
            }

            var byLastName = _clientProvider.Client.CredentialHolders.Query(null, searchString);
            if (byLastName != null)
            {
                foreach (var ch in byLastName.CredentialHolders)
                {
                    if (!merged.ContainsKey(ch.Id))
                        merged.Add(ch.Id, ch);
                }
            }

            if (merged.Count == 0)
            {
                return new ACCredentialHolderSearchResults(Enumerable.Empty<ACCredentialHolderSearchResult>(),
                                                           false);
            }

            var context = _clientProvider.CreateContext();

            var all = new List<ACCredentialHolderSearchResult>();

            // Holders the mapper turns into null are dropped before the limit is applied.
            foreach (var ch in merged.Values)
            {
                var result = _mapper.MapSearchResult(ch, context);
                if (result != null)
                    all.Add(result);
            }

            // The flag compares the mapped count with the limit: with 7 results and a limit of 5,
            // 5 are returned and the flag is true; with exactly 5 results it is false.
            return new ACCredentialHolderSearchResults(all.Take(searchLimit), all.Count > searchLimit);
        }

        #endregion

        #region Private Methods

        private void OnEntriesRemoved(
            object sender,
            IEnumerable<Platform.Access.Client.Models.CredentialHolder> entries)
        {
            // Null input is logged and ignored; otherwise the ids of the removed entries are
            // passed to the base class invalidation event.
            if (entries == null)
            {
                ACUtil.Log(false, LogLocation.CredentialHolderManager, "Received null in 'OnEntriesRemoved'");
                return;
            }

            FireCredentialHoldersInvalidated(entries.Select(e => e.Id));
        }

        #endregion
    }
}
