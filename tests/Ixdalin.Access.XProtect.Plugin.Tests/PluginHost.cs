/*
 * Builds the objects a test needs and records what the access control system reports. The
 * constructor starts the AMS on a fresh URI, initializes definition and plug-in, creates the
 * system and gives it its settings. It then subscribes handlers that push every report into
 * concurrent queues. Tests read those queues after polling them with WaitFor, and Connected and
 * Fetch wrap the usual fetch, init and connect sequence.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ixdalin.Access.XProtect.Plugin.Common;
using Ixdalin.Platform.Access.Client;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Tests
{
    /// <summary>
    /// Does the Event Server's part for a test: the stand-in AMS on the test world at a URI of its own, the plug-in
    /// definition, plug-in and system joined as the host joins them, and everything the system fires.
    /// </summary>
    internal sealed class PluginHost : IDisposable
    {
        public PluginHost(IRetryPolicy retryPolicy = null, string clientSecret = null, string discoveryUri = null)
        {
            Ams = AmsServer.Load("world.json");
            // A new GUID path per host keeps hosts on the same port apart, so two hosts in one
            // test each get their own discovery URI.
            Ams.DiscoveryUri = $"http://localhost:62904/{Guid.NewGuid()}/.discovery";
            Ams.Start();

            Definition = new AccessACPluginDefinition();
            Definition.Init();
            var plugin = Definition.ACPlugins.Single();
            plugin.Init();

            // With a retry policy the system is constructed directly so that policy can be passed
            // in; every other constructor argument is null.
            System = retryPolicy == null
                ? plugin.GenerateAccessControlSystem()
                : new AccessSystem(null, null, retryPolicy, null, null, null, null, null, null, null, null, null, null);
            // A null clientSecret or discoveryUri falls back to the running AMS's value, so a test
            // can override just the one setting it wants to break.
            System.SetProperties(Properties(discoveryUri ?? Ams.DiscoveryUri, Ams.ClientId, clientSecret ?? Ams.ClientSecret));

            // The handlers are attached before any fetch or connect, so the queues see every
            // report from those calls.
            System.ConfigurationManager.FetchConfigurationStatusChanged += (sender, e) => Statuses.Enqueue(e);
            System.ConnectionManager.ACSystemConnectionStateChanged += (sender, e) => ConnectionStates.Enqueue(e);
            // Events, states and invalidated holders arrive in batches and are queued one by one
            // in batch order.
            System.EventManager.EventsOccurred += (sender, e) => e.ToList().ForEach(Events.Enqueue);
            System.StateManager.StatesChanged += (sender, e) => e.ToList().ForEach(States.Enqueue);
            System.CredentialHolderManager.CredentialHoldersInvalidated += (sender, e) => e.ToList().ForEach(InvalidatedHolders.Enqueue);
        }

        public AmsServer Ams { get; }
        public AccessACPluginDefinition Definition { get; }
        public ACSystem System { get; }
        /// <summary>
        /// Concurrent queues let reports come in from other threads while the test thread reads
        /// them.
        /// </summary>
        public ConcurrentQueue<ACFetchConfigurationStatusChangedEventArgs> Statuses { get; } = new ConcurrentQueue<ACFetchConfigurationStatusChangedEventArgs>();
        public ConcurrentQueue<bool> ConnectionStates { get; } = new ConcurrentQueue<bool>();
        public ConcurrentQueue<ACEvent> Events { get; } = new ConcurrentQueue<ACEvent>();
        public ConcurrentQueue<ACState> States { get; } = new ConcurrentQueue<ACState>();
        public ConcurrentQueue<string> InvalidatedHolders { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// The three settings are built in the order the plug-in lists its property definitions;
        /// tests use Take(2) on this list to leave the secret out.
        /// </summary>
        public static List<ACProperty> Properties(string discoveryUri, string clientId, string clientSecret)
        {
            return new List<ACProperty>
            {
                new ACProperty("ConfigurationKeys.DiscoveryUri", discoveryUri),
                new ACProperty("ConfigurationKeys.ClientId", clientId),
                new ACProperty("ConfigurationKeys.ClientSecret", clientSecret)
            };
        }

        /// <summary>
        /// A host whose system has fetched and applied its configuration, and is connected.
        /// </summary>
        public static PluginHost Connected(IRetryPolicy retryPolicy = null)
        {
            var host = new PluginHost(retryPolicy);
            host.System.Init(host.Fetch());
            host.System.ConnectionManager.Connect();
            // LastOrDefault is false on an empty queue, so the wait lasts until a connected state
            // is the latest one reported.
            host.WaitFor(() => host.ConnectionStates.LastOrDefault());
            return host;
        }

        /// <summary>
        /// Fetches the configuration; null when the fetch reports an error.
        /// </summary>
        public ACConfiguration Fetch()
        {
            System.ConfigurationManager.StartFetchConfiguration();
            // Statuses with progress only do not end the wait; it ends once any status carries a
            // configuration or an error.
            WaitFor(() => Statuses.Any(e => e.Configuration != null || e.ErrorMessage != null));
            // After an error no status holds a configuration, so LastOrDefault gives null.
            return Statuses.Select(e => e.Configuration).LastOrDefault(e => e != null);
        }

        public void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Polls every 20 ms for up to ten seconds, then throws so a missing report fails
                // the test instead of hanging it.
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                {
                    throw new TimeoutException("The plug-in did not report what the test waits for");
                }

                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // Closes in reverse order of creation: the system, then the definition, then the AMS.
            System.Close();
            Definition.Close();
            Ams.Stop();
        }
    }
}
