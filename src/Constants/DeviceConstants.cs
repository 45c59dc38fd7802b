namespace Ixdalin.Access.XProtect.Plugin.Constants
{
    /// <summary>
    /// Defines a set of constants related to devices.
    /// </summary>
    internal static class DeviceConstants
    {
        /// <summary>
        /// The virtual door id prefix
        /// </summary>
        public const string VirtualDoorIdPrefix = "VIRTUALDOOR";

        /// <summary>
        /// The device family configuration key.
        /// </summary>
        public const string DeviceFamilyKey = nameof(DeviceConstants) + ".DeviceFamily";
    }
}
