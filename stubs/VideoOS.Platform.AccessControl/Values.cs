// Stand-in for XProtect's access-control plug-in API (the host program, XProtect's Event Server, is not rebuilt):
// the values that a plug-in and the host hand each other.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VideoOS.Platform.AccessControl.Elements;

namespace VideoOS.Platform.AccessControl.Plugin
{
    public class ACProperty
    {
        public ACProperty(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public string Value { get; }
    }

    public class ACPropertyDefinition
    {
        public ACPropertyDefinition(string key, string displayName, string defaultValue, int order, bool isRequired,
            string tooltip, string valueType, List<ACProperty> options)
        {
            Key = key;
            DisplayName = displayName;
            DefaultValue = defaultValue;
            Order = order;
            IsRequired = isRequired;
            Tooltip = tooltip;
            ValueType = valueType;
            Options = options;
        }

        public string Key { get; }
        public string DisplayName { get; }
        public string DefaultValue { get; }
        public int Order { get; }
        public bool IsRequired { get; }
        public string Tooltip { get; }
        public string ValueType { get; }
        public List<ACProperty> Options { get; }
    }

    /// <summary>
    /// The answer to a validation: no key and no error text when the properties are valid.
    /// </summary>
    public class ACPropertyValidationResult
    {
        public ACPropertyValidationResult()
        {
        }

        public ACPropertyValidationResult(string key, string errorText)
        {
            Key = key;
            ErrorText = errorText;
        }

        public string Key { get; }
        public string ErrorText { get; }
    }

    /// <summary>
    /// In this stub, this class, ACIconInfo and ACExternalCommand below have no members, while the
    /// real classes carry the data the host reads from them; code built against the stub can only
    /// create them empty.
    /// </summary>
    public class ACCategoryInfo
    {
    }

    public class ACIconInfo
    {
    }

    public class ACExternalCommand
    {
    }

    /// <summary>
    /// A configuration: the elements a plug-in reports, with the server among them.
    /// </summary>
    public class ACConfiguration
    {
        private ACConfiguration(DateTime timestamp, IReadOnlyList<ACElement> elements)
        {
            Timestamp = timestamp;
            Elements = elements;
            ACServer = elements.OfType<ACServer>().FirstOrDefault();
        }

        public DateTime Timestamp { get; }
        public IReadOnlyList<ACElement> Elements { get; }
        public ACServer ACServer { get; }

        /// <summary>
        /// This stub takes the elements as they are given: with no ACServer among them, ACServer
        /// stays null, and duplicate ids or unknown type ids pass. The real factory rejects an
        /// invalid configuration with an exception.
        /// </summary>
        public static ACConfiguration CreateACConfiguration(DateTime timestamp, IEnumerable<ACElement> elements)
        {
            return new ACConfiguration(timestamp, elements.ToList());
        }
    }

    public class ACFetchConfigurationStatusChangedEventArgs : EventArgs
    {
        public ACFetchConfigurationStatusChangedEventArgs(double progress, string message)
        {
            Progress = progress;
            Message = message;
        }

        public ACFetchConfigurationStatusChangedEventArgs(ACConfiguration configuration)
        {
            Configuration = configuration;
        }

        public ACFetchConfigurationStatusChangedEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public double Progress { get; }
        public string Message { get; }
        public ACConfiguration Configuration { get; }
        public string ErrorMessage { get; }
    }

    public class ACCredentialHolder
    {
        public ACCredentialHolder(string id, string name, IEnumerable<string> roles, Bitmap image, IEnumerable<ACProperty> properties)
        {
            Id = id;
            Name = name;
            Roles = roles;
            Image = image;
            Properties = properties;
        }

        public string Id { get; }
        public string Name { get; }
        public IEnumerable<string> Roles { get; }
        public Bitmap Image { get; }
        public IEnumerable<ACProperty> Properties { get; }
    }

    public class ACCredentialHolderSearchResult
    {
        public ACCredentialHolderSearchResult(string id, string name, IEnumerable<string> roles)
        {
            Id = id;
            Name = name;
            Roles = roles;
        }

        public string Id { get; }
        public string Name { get; }
        public IEnumerable<string> Roles { get; }
    }

    public class ACCredentialHolderSearchResults
    {
        public ACCredentialHolderSearchResults(IEnumerable<ACCredentialHolderSearchResult> results, bool moreAvailable)
        {
            Results = results.ToList();
            MoreAvailable = moreAvailable;
        }

        public IReadOnlyList<ACCredentialHolderSearchResult> Results { get; }
        public bool MoreAvailable { get; }
    }

    public class ACCommandResult
    {
        public ACCommandResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; }
        public string Message { get; }
    }
}
