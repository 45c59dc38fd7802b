using Ixdalin.Platform.Access.Client.Models;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Configuration
{
    /// <summary>
    /// Defines a card holder entity mapper
    /// </summary>
    public interface ICredentialHolderMapper :
        IAccessEntityMapper<CredentialHolder, ACCredentialHolder, AccessApiContext>
    {
        /// <summary>
        /// Maps a <see cref="CredentialHolder"/> instance to <see cref="ACCredentialHolderSearchResult"/>
        /// </summary>
        /// <param name="source">The source instance</param>
        /// <param name="context">The context object</param>
        /// <returns>An instance of <see cref="ACCredentialHolderSearchResult"/></returns>
        ACCredentialHolderSearchResult MapSearchResult(CredentialHolder source, AccessApiContext context);
    }
}
