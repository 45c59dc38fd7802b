/*
 * Registers the access control plugin with the VideoOS plugin framework. Init fills the exposed
 * list with a single AccessPlugin and Close empties it, so ACPlugins is empty before Init and
 * after Close.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin
{
    public class AccessACPluginDefinition : ACPluginDefinition
    {
        private readonly List<ACPlugin> _accessControlPlugins = new List<ACPlugin>();

        public override Guid Id => new Guid("a0c198dc-1e38-45b1-abf9-775894b652e0");
        public override string Name => "AMS - XProtect Plugin";
        public override string Manufacturer => "Ixdalin Security Systems";
        public override string VersionString => ThisAssembly.AssemblyVersion;

        public override List<ACPlugin> ACPlugins => _accessControlPlugins;

        public override void Init()
        {
            _accessControlPlugins.Add(new AccessPlugin());
        }

        public override void Close()
        {
            _accessControlPlugins.Clear();
        }
    }
}
