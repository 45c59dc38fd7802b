/*
 * Holds the states reported by one device together with its id and family. The constructor checks
 * that the list is non-empty and that every state came from that device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Platform.Access.Client.Models;

namespace Ixdalin.Access.XProtect.Plugin.Configuration.Mappers
{
    public class DeviceState
    {
        public DeviceState(string deviceId, string deviceFamily, IReadOnlyList<State> states)
        {
            if (string.IsNullOrEmpty(deviceId)) throw new ArgumentNullException(nameof(deviceId));
            if (string.IsNullOrEmpty(deviceFamily)) throw new ArgumentNullException(nameof(deviceFamily));
            if (states == null) throw new ArgumentNullException(nameof(states));
            // A null or empty id or family raises ArgumentNullException; a non-null list with no
            // states raises ArgumentException instead.
            if (states.Count == 0) throw new ArgumentException("States cannot be empty");

            // Each SourceId must equal deviceId by ordinal comparison, and a single mismatch
            // rejects the whole list.
            if (states.Any(e => e.SourceId != deviceId))
            {
                throw new ArgumentException("Some of the states did not originate from the same source");
            }

            DeviceId = deviceId;
            DeviceFamily = deviceFamily;
            States = states;
        }

        public string DeviceId { get; }

        public string DeviceFamily { get; }

        public IReadOnlyList<State> States { get; }
    }
}
