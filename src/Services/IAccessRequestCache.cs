namespace Ixdalin.Access.XProtect.Plugin.Services
{
    /// <summary>
    /// Defines an in-memory cache for access requests.
    /// </summary>
    public interface IAccessRequestCache
    {
        /// <summary>
        /// Finds the most recent access request for the given id.
        /// </summary>
        /// <param name="readerId">The reader id</param>
        /// <returns>A instance of <see cref="AccessRequest"/></returns>
        AccessRequest GetLastAccessRequest(string readerId);

        /// <summary>
        /// Adds an access request to the cache.
        /// </summary>
        /// <param name="accessRequest">The <see cref="AccessRequest"/> to add</param>
        void AddAccessRequest(AccessRequest accessRequest);

        /// <summary>
        /// Removes an access request from the cache.
        /// </summary>
        /// <param name="accessRequest">The <see cref="AccessRequest"/> to remove</param>
        /// <returns><see langword="true"/>if the requests is found and removed, otherwise <see langword="false"/></returns>
        bool RemoveAccessRequest(AccessRequest accessRequest);
    }
}
