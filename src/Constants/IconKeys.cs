using VideoOS.Platform.AccessControl;

namespace Ixdalin.Access.XProtect.Plugin.Constants
{
    /// <summary>
    /// Defines a set of constants related to icon keys.
    /// </summary>
    internal static class IconKeys
    {
        /// <summary>
        /// The icon key of an element that has no icon of its own.
        /// </summary>
        public const string Missing = ACBuiltInIconKeys.None;
    }
}
