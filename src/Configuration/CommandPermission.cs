namespace Ixdalin.Access.XProtect.Plugin.Configuration
{
    /// <summary>
    /// Defines a command permission.
    /// </summary>
    public enum CommandPermission
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Door commands.
        /// </summary>
        Door = 1,

        /// <summary>
        /// Reader commands.
        /// </summary>
        Reader = 2,

        /// <summary>
        /// Controller commands.
        /// </summary>
        Controller = 3,

        /// <summary>
        /// System commands.
        /// </summary>
        System = 4,

        /// <summary>
        /// SpecialDoor commands.
        /// </summary>
        SpecialDoor = 5,

        /// <summary>
        /// DipDop commands.
        /// </summary>
        DipDop = 6,

        /// <summary>
        /// TianJing door close (CSP) commands.
        /// </summary>
        TianJingDoorCloseCsp = 7
    }
}
