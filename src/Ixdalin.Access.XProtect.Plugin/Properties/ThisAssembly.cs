#pragma warning disable 1591

namespace Ixdalin.Access.XProtect.Plugin
{
    using System;
    using System.CodeDom.Compiler;

    [GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.0.28.11123")]
    internal static class ThisAssembly
    {
        internal const string AssemblyVersion = "4.0.1.45490";
        internal const string AssemblyFileVersion = "4.0.1.45490";
        internal const string AssemblyInformationalVersion = "4.0.1+b2b1a68062";
        internal const string AssemblyName = "Ixdalin.Access.XProtect.Plugin";
        internal const string AssemblyTitle = "Ixdalin.Access.XProtect.Plugin";
        internal const string AssemblyConfiguration = "Release";
        internal const string GitCommitId = "b2b1a68062f580623a975b4f14e6f8cfb7121fb1";
        internal const string RootNamespace = "Ixdalin.Access.XProtect.Plugin";
        internal static readonly System.DateTime GitCommitDate = new DateTime(637704967140000000L, DateTimeKind.Utc);
    }
}
