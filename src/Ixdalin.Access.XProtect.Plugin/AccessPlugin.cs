/*
 * Describes the configurable plugin to the host. Init registers three string properties with
 * defaults: the discovery address, the client id and the client secret. ValidateProperties checks
 * the values the host submits against those definitions, and GenerateAccessControlSystem hands out
 * an AccessSystem that does the actual work. Icons, categories and property definitions are
 * returned as read-only views over lists the class holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin
{
    using Constants;
    using Resources;
    using StringResources = Resources.StringResources;

    public class AccessPlugin : ACPlugin
    {
        private readonly List<ACPropertyDefinition> _propertyDefinitions = new List<ACPropertyDefinition>();
        private readonly List<ACCategoryInfo> _categories = new List<ACCategoryInfo>();
        private readonly List<ACIconInfo> _icons = new List<ACIconInfo>();

        public override Guid Id => new Guid("34521A26-054B-4094-A7B4-54EE4D8639DF");
        public override string Name => "AMS - XProtect Plugin";
        /// <summary>
        /// Parsed from the assembly version string each time it is read, so that string must be in
        /// a form Version accepts.
        /// </summary>
        public override Version Version => new Version(ThisAssembly.AssemblyVersion);
        public override string VersionText => ThisAssembly.AssemblyVersion;

        public override Image Icon => null;

        public override void Init()
        {
            // Definitions exist only after Init. Before it, GetPropertyDefinitions returns an
            // empty view and ValidateProperties skips every property as unknown. The discovery
            // default is built from the local machine name. The secret is declared with the
            // password string type rather than the plain one.
            _propertyDefinitions.AddRange(new List<ACPropertyDefinition>
            {
                new ACPropertyDefinition(
                    ConfigurationKeys.DiscoveryUri,
                    StringResources.DiscoveryUri,
                    $"https://{Environment.MachineName}:62904/",
                    0,
                    true,
                    StringResources.DiscoveryUriTooltip,
                    "StringType",
                    new List<ACProperty>()),
                new ACPropertyDefinition(
                    ConfigurationKeys.ClientId,
                    StringResources.ClientId,
                    "client",
                    0,
                    true,
                    StringResources.ClientIdTooltip,
                    "StringType",
                    new List<ACProperty>()),
                new ACPropertyDefinition(
                    ConfigurationKeys.ClientSecret,
                    StringResources.ClientSecret,
                    "secret",
                    0,
                    true,
                    StringResources.ClientSecretTooltip,
                    "PasswordStringType",
                    new List<ACProperty>())
            });
        }

        public override void Close()
        {
            // this will get called when the plugin is unloaded.
        }

        public override IEnumerable<ACIconInfo> GetIcons()
        {
            return new ReadOnlyCollection<ACIconInfo>(_icons);
        }

        public override IEnumerable<ACCategoryInfo> GetCategories()
        {
            return _categories.AsReadOnly();
        }

        public override IEnumerable<ACPropertyDefinition> GetPropertyDefinitions()
        {
            return _propertyDefinitions.AsReadOnly();
        }

        /// <summary>
        /// Returns on the first property that fails, checking in the order the properties arrive.
        /// Keys with no matching definition are ignored.
        /// </summary>
        public override ACPropertyValidationResult ValidateProperties(IEnumerable<ACProperty> properties)
        {
            foreach (var property in properties)
            {
                var definition = _propertyDefinitions.FirstOrDefault(e => e.Key.Equals(property.Key));
                if (definition == null)
                {
                    continue; // unknown key
                }

                switch (property.Key)
                {
                    case ConfigurationKeys.DiscoveryUri:
                        if (!IsValidUrl(property.Value))
                        {
                            return new ACPropertyValidationResult(property.Key, StringResources.ValidationInvalidDiscoveryAddress);
                        }

                        break;

                    case ConfigurationKeys.ClientId:
                    case ConfigurationKeys.ClientSecret:
                        if (string.IsNullOrEmpty(property.Value))
                        {
                            // The message uses the definition's display name, so the user sees the
                            // label rather than the key.
                            var text = string.Format(StringResources.ValidationCannotBeEmptyFormat, definition.DisplayName);
                            return new ACPropertyValidationResult(property.Key, text);
                        }

                        break;
                }
            }

            // Reached only when every known property passed its check, or when the input was
            // empty.
            return new ACPropertyValidationResult();
        }

        public override ACSystem GenerateAccessControlSystem()
        {
            // Each call creates a new system whose dependencies are all built by the parameterless
            // constructor.
            return new AccessSystem();
        }

        private static bool IsValidUrl(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            if (!Uri.TryCreate(address, UriKind.Absolute, out var uri))
            {
                return false;
            }

            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }
    }
}
