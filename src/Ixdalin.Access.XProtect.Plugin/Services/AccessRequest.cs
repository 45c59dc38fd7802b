/*
 * Records one pending access request from a reader: the reader and credential, when the request
 * expires and when it was created locally. FromAcsEvent builds one from an access event and fills
 * in a default expiry when the event has none.
 */
using System;
using System.Runtime.CompilerServices;
using Ixdalin.Access.XProtect.Plugin.Constants;
using Ixdalin.Platform.Access.Client.Models;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Services
{
    public class AccessRequest
    {
        /// <summary>
        /// Both ids must be non-empty; an empty string raises ArgumentNullException just as null
        /// does.
        /// </summary>
        public AccessRequest(string readerId, string credentialId, DateTimeOffset expirationTime)
        {
            if (string.IsNullOrEmpty(readerId))
            {
                throw new ArgumentNullException(nameof(readerId));
            }

            if (string.IsNullOrEmpty(credentialId))
            {
                throw new ArgumentNullException(nameof(credentialId));
            }

            ReaderId = readerId;
            CredentialId = credentialId;
            ExpirationTime = expirationTime;
            // SeenTime is the local UTC clock at construction, not the event's time, and the cache
            // ages entries from it.
            SeenTime = DateTimeOffset.UtcNow;
        }

        public string ReaderId { get; }
        public string CredentialId { get; }

        public DateTimeOffset ExpirationTime { get; }
        public DateTimeOffset SeenTime { get; }

        public bool HasExpired => DateTimeOffset.UtcNow > ExpirationTime;

        public override string ToString()
        {
            return $"[{ReaderId}] {CredentialId}, expiring at {ExpirationTime}";
        }

        public static AccessRequest FromAcsEvent(AcsEvent sourceEvent)
        {
            DateTimeOffset eventExpirationTime;
            if (sourceEvent.ExpirationTime.HasValue)
            {
                eventExpirationTime = sourceEvent.ExpirationTime.Value;
            }
            else
            {
                // For example, an event created at 10:00:00 with no expiration time gets 10:00:33.
                eventExpirationTime = sourceEvent.CreationTime.AddSeconds(33);

                var message = $"Access request event {sourceEvent.Id} is missing expiration time, using default (33s)";
                ACUtil.Log(false, LogLocation.EventManager, message);
            }

            // The event's device id becomes the reader id, so an event lacking a device or
            // credential id throws here.
            return new AccessRequest(
                sourceEvent.DeviceId,
                sourceEvent.CredentialId,
                eventExpirationTime);
        }
    }
}
