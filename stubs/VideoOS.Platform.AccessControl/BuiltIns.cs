// Stand-in for XProtect's access-control plug-in API (the host program, XProtect's Event Server, is not rebuilt):
// the built-in keys that the plug-in names; each value is its own name.
namespace VideoOS.Platform.AccessControl
{
    public static class ACBuiltInIconKeys
    {
        public const string None = nameof(None);
        public const string Command = nameof(Command);
        public const string Server = nameof(Server);
        public const string ServerConnected = nameof(ServerConnected);
        public const string ServerDisconnected = nameof(ServerDisconnected);
        public const string Controller = nameof(Controller);
        public const string ControllerConnected = nameof(ControllerConnected);
        public const string ControllerDisconnected = nameof(ControllerDisconnected);
        public const string AccessPoint = nameof(AccessPoint);
        public const string Door = nameof(Door);
        public const string DoorUnknown = nameof(DoorUnknown);
        public const string DoorOpen = nameof(DoorOpen);
        public const string DoorClosed = nameof(DoorClosed);
        public const string DoorClosedLocked = nameof(DoorClosedLocked);
        public const string DoorOpenUnlocked = nameof(DoorOpenUnlocked);
        public const string DoorError = nameof(DoorError);
    }

    public static class ACBuiltInStateProperties
    {
        public const string ServerStatusConnectionMessage = nameof(ServerStatusConnectionMessage);
    }
}

namespace VideoOS.Platform.AccessControl.TypeCategories
{
    public static class ACBuiltInEventTypeCategories
    {
        public const string AccessRequest = nameof(AccessRequest);
        public const string CredentialHolderAccessGranted = nameof(CredentialHolderAccessGranted);
        public const string CredentialHolderAccessDenied = nameof(CredentialHolderAccessDenied);
        public const string Warning = nameof(Warning);
        public const string Alarm = nameof(Alarm);
    }

    public static class ACBuiltInStateTypeCategories
    {
        public const string ServerStatusConnectionConnected = nameof(ServerStatusConnectionConnected);
        public const string ServerStatusConnectionNotConnected = nameof(ServerStatusConnectionNotConnected);
        public const string Warning = nameof(Warning);
        public const string DoorStateOpen = nameof(DoorStateOpen);
        public const string DoorStateClosed = nameof(DoorStateClosed);
        public const string DoorStateLocked = nameof(DoorStateLocked);
        public const string DoorStateUnlocked = nameof(DoorStateUnlocked);
    }

    public static class ACBuiltInCommandTypeCategories
    {
        public const string AccessRequest = nameof(AccessRequest);
        public const string GrantAccess = nameof(GrantAccess);
    }

    public static class ACBuiltInUnitTypeCategories
    {
        public const string AccessPoint = nameof(AccessPoint);
        public const string Door = nameof(Door);
    }
}
