using System;
using System.Collections.Generic;
using Ixdalin.Platform.Access.Client.Models;

namespace Ixdalin.Access.XProtect.Plugin.Services
{
    /// <summary>
    /// Defines an interface for a cache holding credential holders.
    /// </summary>
    public interface ICredentialHolderCache
    {
        /// <summary>
        /// Gets a count of entries in the cache.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Occurs when items are removed from the cache.
        /// </summary>
        event EventHandler<IEnumerable<CredentialHolder>> EntriesRemoved;

        /// <summary>
        /// Gets the credential holder for the given <paramref name="credentialHolderId"/>.
        /// </summary>
        /// <param name="credentialHolderId">The id of the <see cref="CredentialHolder"/></param>
        /// <returns>A <see cref="CredentialHolder"/> or <see langword="null"/> if none found with the given id.</returns>
        CredentialHolder GetCredentialHolder(string credentialHolderId);

        /// <summary>
        /// Drops the cache.
        /// </summary>
        void DropCache();

        /// <summary>
        /// Drops credential holders by <paramref name="credentialHolderIds"/>.
        /// </summary>
        /// <param name="credentialHolderIds">The ids of the credential holders to be dropped</param>
        void DropEntries(IEnumerable<string> credentialHolderIds);
    }
}
