// The start of the plug-in: a console program that does the part of XProtect's Event Server (which is not rebuilt)
// against the stand-in Access Management Server, and prints everything that the plug-in reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixdalin.Access.XProtect.Plugin;
using Ixdalin.Platform.Access.Client;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace XProtectHost
{
    internal static class Program
    {
        /// <summary>
        /// Returns 2 for a wrong argument count, 1 when the plug-in refuses the settings, and 0
        /// after a normal exit.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: XProtectHost.exe <ams-world.json> <discovery-uri> <client-id> <client-secret>");
                return 2;
            }

            var ams = AmsServer.Load(args[0]);
            ams.Start();

            var definition = new AccessACPluginDefinition();
            definition.Init();
            // Single() throws unless the definition exposes exactly one plug-in.
            var plugin = definition.ACPlugins.Single();
            plugin.Init();
            Console.WriteLine($"definition: {definition.Name} by {definition.Manufacturer}, version {definition.VersionString}");
            Console.WriteLine($"plugin: {plugin.Name}, version {plugin.VersionText}");

            // Settings are paired with arguments by position: the i-th key gets args[i + 1]. So
            // with three definitions, key 0 gets the discovery URI, key 1 the client id and key 2
            // the secret. With more than three definitions, args[i + 1] runs past the array and
            // throws.
            var keys = plugin.GetPropertyDefinitions().Select(e => e.Key).ToList();
            var properties = keys.Select((key, i) => new ACProperty(key, args[i + 1])).ToList();
            // Any non-null ErrorText stops the program before a system is generated.
            var validation = plugin.ValidateProperties(properties);
            if (validation.ErrorText != null)
            {
                Console.WriteLine($"settings refused: {validation.ErrorText}");
                return 1;
            }

            // The validated properties are applied to the new system before Listen attaches its
            // handlers, so only reports raised after startup are printed.
            var system = plugin.GenerateAccessControlSystem();
            system.SetProperties(properties);
            Listen(system);

            string line;
            // The loop ends on end of input or on a line whose trimmed text is exactly "quit", so
            // surrounding spaces are allowed.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Any exception from a command is printed and the loop carries on. This covers too
                // few words (an index past the array) and a non-numeric count for "search".
                try
                {
                    Run(words, ams, system);
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"failed: {exception.Message}");
                }
            }

            // The system is closed before the definition that produced it.
            system.Close();
            definition.Close();
            return 0;
        }

        private static void Run(string[] words, AmsServer ams, ACSystem system)
        {
            // An empty or all-space line splits into no words, so FirstOrDefault gives null and
            // nothing runs.
            switch (words.FirstOrDefault())
            {
                case null:
                    break;
                case "fetch":
                    Fetch(system);
                    break;
                case "connect":
                    system.ConnectionManager.Connect();
                    break;
                case "disconnect":
                    system.ConnectionManager.Disconnect();
                    break;
                case "command":
                    // Usage is "command <a> <b>": the second and third words go to ExecuteCommand
                    // together with the operating-system user name.
                    var result = system.CommandManager.ExecuteCommand(words[1], words[2], Environment.UserName);
                    Console.WriteLine($"command result: success={result.Success} message={result.Message}");
                    break;
                case "holder":
                    var holder = system.CredentialHolderManager.GetCredentialHolder(words[1]);
                    Console.WriteLine(holder == null
                        ? "holder: none"
                        : $"holder: {holder.Id} '{holder.Name}' roles=[{string.Join(", ", holder.Roles)}] " +
                          $"photo={(holder.Image == null ? "none" : $"{holder.Image.Width}x{holder.Image.Height}")} {Format(holder.Properties)}");
                    break;
                case "search":
                    // Usage is "search <text> <count>". The count goes through int.Parse, so
                    // "search bob x" throws a FormatException, which the loop reports.
                    var results = system.CredentialHolderManager.SearchCredentialHolders(words[1], int.Parse(words[2]));
                    results.Results.ToList().ForEach(e => Console.WriteLine($"search result: {e.Id} '{e.Name}' roles=[{string.Join(", ", e.Roles)}]"));
                    Console.WriteLine($"search: {results.Results.Count} results, more available: {results.MoreAvailable}");
                    break;
                case "event":
                    // The fourth word is optional and is passed as null when absent, so "event a
                    // b" and "event a b c" both work.
                    ams.RaiseEvent(words[1], words[2], words.Length > 3 ? words[3] : null);
                    break;
                case "state":
                    ams.SetState(words[1], words[2], words[3]);
                    break;
                case "ams-stop":
                    ams.Stop();
                    break;
                case "ams-start":
                    ams.Start();
                    break;
                default:
                    Console.WriteLine($"unknown command: {words[0]}");
                    break;
            }
        }

        private static void Listen(ACSystem system)
        {
            // This handler prints only errors and progress reports (no configuration). The final
            // configuration is consumed by Fetch's own temporary handler.
            system.ConfigurationManager.FetchConfigurationStatusChanged += (sender, e) =>
            {
                if (e.ErrorMessage != null)
                {
                    Console.WriteLine($"fetch error: {e.ErrorMessage}");
                }
                else if (e.Configuration == null)
                {
                    Console.WriteLine($"fetch progress: {e.Progress:P0} {e.Message}");
                }
            };
            system.ConnectionManager.ACSystemConnectionStateChanged += (sender, isConnected) =>
                Console.WriteLine($"connection state: {isConnected}");
            system.EventManager.EventsOccurred += (sender, events) => events.ToList().ForEach(e =>
                Console.WriteLine($"event: {e.EventTypeId} source={e.SourceId} '{e.Message}' " +
                                  $"holders=[{string.Join(", ", e.CredentialHolderIds)}] {Format(e.Properties)}"));
            system.StateManager.StatesChanged += (sender, states) => states.ToList().ForEach(e =>
                Console.WriteLine($"state: {e.SourceId} [{string.Join(", ", e.StateTypeIds)}] icon={e.IconKey} {Format(e.Properties)}"));
            system.CredentialHolderManager.CredentialHoldersInvalidated += (sender, ids) =>
                Console.WriteLine($"credential holders invalidated: {string.Join(", ", ids)}");
        }

        /// <summary>
        /// Fetch subscribes a temporary handler, starts the fetch and waits up to one minute for a
        /// final report. It then unsubscribes. On success it prints every element and hands the
        /// configuration to system.Init.
        /// </summary>
        private static void Fetch(ACSystem system)
        {
            ACConfiguration configuration = null;
            var done = new ManualResetEventSlim();
            EventHandler<ACFetchConfigurationStatusChangedEventArgs> onStatus = (sender, e) =>
            {
                // A report carrying a configuration or an error ends the wait; progress reports
                // are ignored. After an error, configuration stays null.
                if (e.Configuration != null || e.ErrorMessage != null)
                {
                    configuration = e.Configuration;
                    done.Set();
                }
            };

            system.ConfigurationManager.FetchConfigurationStatusChanged += onStatus;
            system.ConfigurationManager.StartFetchConfiguration();
            // The result of Wait is ignored: after a timeout configuration is still null, so the
            // check below returns.
            done.Wait(TimeSpan.FromMinutes(1));
            system.ConfigurationManager.FetchConfigurationStatusChanged -= onStatus;

            // Both an error report and a timeout end up here, and system.Init is then not called.
            if (configuration == null)
            {
                return;
            }

            foreach (var element in configuration.Elements)
            {
                // The parent is shown only for units, and categories only for type elements; other
                // elements print just type, id and name.
                var parent = element is ACUnit unit ? $" parent='{unit.ParentId}'" : string.Empty;
                var categories = element is ACTypeElement type ? $" categories=[{string.Join(", ", type.Categories)}]" : string.Empty;
                Console.WriteLine($"configuration: {element.GetType().Name} {element.Id} '{element.Name}'{parent}{categories}");
            }

            system.Init(configuration);
        }

        private static string Format(IEnumerable<ACProperty> properties)
        {
            // Properties with keys a and b and values 1 and 2 give "{a=1, b=2}"; no properties
            // give "{}".
            return "{" + string.Join(", ", properties.Select(e => $"{e.Key}={e.Value}")) + "}";
        }
    }
}
