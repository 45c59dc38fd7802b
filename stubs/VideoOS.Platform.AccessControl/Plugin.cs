// Stand-in for XProtect's access-control plug-in API (the host program, XProtect's Event Server, is not rebuilt):
// the base classes that the Event Server loads, with a plain .NET event for each Fire... method.
using System;
using System.Collections.Generic;
using System.Drawing;
using VideoOS.Platform.AccessControl.Elements;

namespace VideoOS.Platform.AccessControl.Plugin
{
    /// <summary>
    /// The entry point that the host loads: offers the plug-ins of an assembly.
    /// </summary>
    public abstract class ACPluginDefinition
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract string Manufacturer { get; }
        public abstract string VersionString { get; }
        public abstract List<ACPlugin> ACPlugins { get; }
        public abstract void Init();
        public abstract void Close();
    }

    /// <summary>
    /// One access-control plug-in: its settings and the systems it creates.
    /// </summary>
    public abstract class ACPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract Version Version { get; }
        public abstract string VersionText { get; }
        public abstract Image Icon { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract IEnumerable<ACIconInfo> GetIcons();
        public abstract IEnumerable<ACCategoryInfo> GetCategories();
        public abstract IEnumerable<ACPropertyDefinition> GetPropertyDefinitions();
        public abstract ACPropertyValidationResult ValidateProperties(IEnumerable<ACProperty> properties);
        public abstract ACSystem GenerateAccessControlSystem();
    }

    /// <summary>
    /// One connected access-control system with its managers.
    /// </summary>
    public abstract class ACSystem
    {
        public abstract ACConnectionManager ConnectionManager { get; }
        public abstract ACConfigurationManager ConfigurationManager { get; }
        public abstract ACCredentialHolderManager CredentialHolderManager { get; }
        public abstract ACCommandManager CommandManager { get; }
        public abstract ACStateManager StateManager { get; }
        public abstract ACEventManager EventManager { get; }
        public abstract IEnumerable<ACExternalCommand> ExternalCommands { get; }
        public abstract void Init(ACConfiguration configuration);
        public abstract void Close();
        public abstract void SetProperties(IEnumerable<ACProperty> properties);
    }

    public abstract class ACConnectionManager
    {
        public event EventHandler<bool> ACSystemConnectionStateChanged;
        public abstract void Connect();
        public abstract void Disconnect();
        protected void FireACSystemConnectionStateChanged(bool isConnected) => ACSystemConnectionStateChanged?.Invoke(this, isConnected);
    }

    public abstract class ACConfigurationManager
    {
        public event EventHandler<ACFetchConfigurationStatusChangedEventArgs> FetchConfigurationStatusChanged;
        public abstract void ApplyConfiguration(ACConfiguration configuration);
        public abstract void StartFetchConfiguration();
        public abstract void CancelFetchConfiguration();
        protected void FireFetchConfigurationStatusChanged(ACFetchConfigurationStatusChangedEventArgs args) => FetchConfigurationStatusChanged?.Invoke(this, args);
    }

    public abstract class ACCredentialHolderManager
    {
        public event EventHandler<IEnumerable<string>> CredentialHoldersInvalidated;
        public abstract bool CredentialHolderImageOverrideEnabled { get; }
        public abstract bool CredentialHolderSearchSupported { get; }
        public abstract ACCredentialHolder GetCredentialHolder(string credentialHolderId);
        public abstract ACCredentialHolderSearchResults SearchCredentialHolders(string searchString, int searchLimit);
        protected void FireCredentialHoldersInvalidated(IEnumerable<string> credentialHolderIds) => CredentialHoldersInvalidated?.Invoke(this, credentialHolderIds);
    }

    public abstract class ACCommandManager
    {
        public abstract ACCommandResult ExecuteCommand(string operationableInstanceId, string commandTypeId, string vmsUsername);
    }

    public abstract class ACStateManager
    {
        public event EventHandler<IEnumerable<ACState>> StatesChanged;
        protected void FireStatesChanged(IEnumerable<ACState> states) => StatesChanged?.Invoke(this, states);
    }

    public abstract class ACEventManager
    {
        public event EventHandler<IEnumerable<ACEvent>> EventsOccurred;
        protected void FireEventsOccurred(IEnumerable<ACEvent> events) => EventsOccurred?.Invoke(this, events);
    }

    /// <summary>
    /// The host's log: one line on standard error.
    /// </summary>
    public static class ACUtil
    {
        public static void Log(bool isError, string location, string message)
        {
            // The real ACUtil.Log writes to the Event Server's own log, so in this stub these
            // lines show up only on the console of whichever process loads it.
            Console.Error.WriteLine($"{(isError ? "ERROR" : "INFO")} [{location}] {message}");
        }
    }
}
