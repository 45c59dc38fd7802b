/*
 * Builds the full and the search-result forms of a credential holder for the access-control layer.
 * Both forms share a "last, first" display name and a single role taken from the company name or,
 * failing that, the person type. Only the full form fetches the holder's photo through the client
 * in the context and attaches company and person-class properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Plugin;

using Ixdalin.Platform.Access.Client;
using Ixdalin.Platform.Access.Client.Models;
using Ixdalin.Access.XProtect.Plugin.Resources;

namespace Ixdalin.Access.XProtect.Plugin.Configuration.Mappers
{
    public class CredentialHolderMapper : ICredentialHolderMapper
    {
        public ACCredentialHolder Map(CredentialHolder credentialHolder, AccessApiContext context)
        {
            if (credentialHolder == null) throw new ArgumentNullException(nameof(credentialHolder));
            if (context == null) throw new ArgumentNullException(nameof(context));

            string id = credentialHolder.Id;
            // Only null parts are replaced, so LastName "Doe" with a null FirstName becomes "Doe,
            // <empty>", while an empty string stays empty.
            string name = (credentialHolder.LastName ?? "<empty>") + ", " + (credentialHolder.FirstName ?? "<empty>");
            IEnumerable<string> roles = GetRoles(credentialHolder);
            Bitmap image = null;
            // Each full mapping makes one client call; if the photo or its image bytes are null,
            // the holder is built with a null image.
            var photo = context.Client.CredentialHolders.GetPhoto(credentialHolder.Id);
            if (photo?.Image != null)
            {
                // The MemoryStream is left open because a Bitmap created from a stream needs that
                // stream for as long as the bitmap is used.
                image = new Bitmap(new MemoryStream(photo.Image) { Position = 0 });
            }
            IEnumerable<ACProperty> properties = GetProperties(credentialHolder);

            return new ACCredentialHolder(id, name, roles, image, properties);
        }

        public ACCredentialHolderSearchResult MapSearchResult(CredentialHolder credentialHolder, AccessApiContext context)
        {
            if (credentialHolder == null) throw new ArgumentNullException(nameof(credentialHolder));
            if (context == null) throw new ArgumentNullException(nameof(context));

            string id = credentialHolder.Id;
            string name = (credentialHolder.LastName ?? "<empty>") + ", " + (credentialHolder.FirstName ?? "<empty>");
            IEnumerable<string> roles = GetRoles(credentialHolder);

            return new ACCredentialHolderSearchResult(id, name, roles);
        }

        private static IEnumerable<string> GetRoles(CredentialHolder credentialHolder)
        {
            var roles = new List<string>();
            // Exactly one role is produced: the company name when it is non-empty, otherwise the
            // person type, which is added even when it is null.
            if (!string.IsNullOrEmpty(credentialHolder.CompanyName))
            {
                roles.Add(credentialHolder.CompanyName);
            }
            else
            {
                roles.Add(credentialHolder.PersonType);
            }

            return roles;
        }

        private static IEnumerable<ACProperty> GetProperties(CredentialHolder person)
        {
            if (person == null)
            {
                return Enumerable.Empty<ACProperty>();
            }

            List<ACProperty> properties = new List<ACProperty>();

            // The company property appears only for a non-empty name, whereas the person class
            // property below is always added, even with a null value.
            if (!string.IsNullOrEmpty(person.CompanyName))
            {
                properties.Add(new ACProperty(StringResources.CredentialHolderMapperCompanyNameField, person.CompanyName));
            }

            // Person class
            properties.Add(new ACProperty(StringResources.CredentialHolderMapperPersonClassField, person.PersonType));

            return properties;
        }
    }
}
